/*
 * Gives selection subclasses two generic helpers: one reduces objects to the value they all share,
 * giving null if they differ or there are none; the other writes a value to every object, doing
 * nothing when it is null.
 */
using System.Linq;

/// <summary>
/// Derived class representing a selection falls into this abstract class.
/// </summary>
public abstract class AbstractObjectSelection
{
    protected delegate S Getter<out S, in T>(T instance);
    protected delegate void Setter<in S, in T>(T instance, S value);
    
    protected static S? GetCommonValue<S, T>(TeltaZo.IwGeometry.IwTArray<T> objs, Getter<S, T> getter) where S : struct
    {
        S? result = null;
        if (objs.Size > 0)
        {
            result = getter(objs.First());
            foreach (T obj in objs)
            {
                // The cast cannot fail, because result is only set to null just before the loop
                // breaks.
                if (!getter(obj).Equals((S)result))
                {
                    result = null;
                    break;
                }
            }
        }

        return result;
    }

    protected static void SetValues<S, T>(TeltaZo.IwGeometry.IwTArray<T> objs, S? value, Setter<S, T> setter) where S : struct
    {
        if (value.HasValue)
        {
            foreach (T obj in objs)
            {
                setter(obj, (S)value);
            }
        }
    }
}
