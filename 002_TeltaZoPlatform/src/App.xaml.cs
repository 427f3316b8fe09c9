using System;
using System.Diagnostics;
using System.Windows;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Tracing starts in the constructor, before the Startup event, so trace output from startup
    /// already reaches the console.
    /// </summary>
    public App()
    {
      StartTracers();
    }

    /// <summary>
    /// Each call adds another listener, so calling it more than once would print every trace line
    /// repeatedly.
    /// </summary>
    private static void StartTracers()
    {
      //Create an instance of TextWriterTraceListener with its target stream as the console output.
      TextWriterTraceListener tr = new TextWriterTraceListener(Console.Out);
 
      //Add tr to the static Listeners property of the Trace class.
      //The Trace class uses the Listeners collection,
      //which is a collection of active trace listen objects that monitor the trace data output.
      Trace.Listeners.Add(tr);
 
      //Set Autoflush property for both Trace class and the TextWriterTraceListener to true,
      //ensuring that trace output will be flushed to all trace listeners.
      Trace.AutoFlush = true;
    }

    private void app_Startup(object sender, StartupEventArgs e)
    {

    }
  }
}
