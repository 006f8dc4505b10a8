/*
 * Entry point that runs the setup application on an STA thread.
 */
using System;

namespace ZsSetup
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new ZsSetupApp().Run();
        }
    }
}
