/*
 * Wraps a reflected method or property together with its UICommandAttribute, so a command mode
 * instance can run the method or set the property from a UI command.
 */
using System;
using System.Reflection;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
    public class SubCommand
    {
        PropertyInfo property;
        MethodInfo method;
        UICommandAttribute command;

        public PropertyInfo Property
        {
            get
            {
                return property;
            }

            set
            {
                property = value;
            }
        }

        public MethodInfo Method
        {
            get
            {
                return method;
            }

            set
            {
                method = value;
            }
        }

        public SubCommand(MethodInfo method, UICommandAttribute command)
        {
            this.method = method;
            this.command = command;
        }

        /// <summary>
        /// Invokes the wrapped parameterless method on commandMode. It does nothing while no method
        /// is set, as with an instance built from a property.
        /// </summary>
        public void Execute(AbstractTopLevelCommandMode commandMode)
        {
            if (this.method != null)
            {
                this.method.Invoke(commandMode, null );
            }
        }

        /// <summary>
        /// Assigns value to the wrapped property on commandMode and does nothing while no property
        /// is set. Reflection's SetValue throws when value does not fit the property type.
        /// </summary>
        public void Execute(AbstractTopLevelCommandMode commandMode, Object value)
        {
            if (this.property != null)
            {
                this.property.SetValue(commandMode, value, null);
            }
        }

        public UICommandAttribute Command
        {
            get { return command; }
        }

        public SubCommand(PropertyInfo property, UICommandAttribute command)
        {
            this.property = property;
            this.command = command;
        }
        
    }
}
