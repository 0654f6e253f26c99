using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Reflection;

namespace PlaceBlockGroupHost
{
    /// <summary>
    /// Does AutoCAD's part and no more: opens the drawing file named on the command line as the
    /// active document, then runs each command typed on standard input, and keeps the windows a
    /// command opens running once the input ends.
    /// </summary>
    public static class Host
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: PlaceBlockGroupHost <drawing file>");
                return 2;
            }
            Application.DocumentManager.Open(args[0], false);
            Type[] types;
            try
            {
                types = typeof(PlaceBlockGroup.Program).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types whose base is missing here, as WPF's are under Mono, cannot be loaded.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            MethodInfo[] commands = types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)).Where(m => m.IsDefined(typeof(CommandMethodAttribute))).ToArray();

            Console.Write("Command: ");
            for (string name = Console.ReadLine(); name != null; name = Console.ReadLine())
            {
                MethodInfo command = commands.FirstOrDefault(m => string.Equals(m.GetCustomAttribute<CommandMethodAttribute>().GlobalName, name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (command == null)
                {
                    Console.WriteLine("Unknown command \"{0}\".", name.Trim());
                }
                else
                {
                    try
                    {
                        command.Invoke(null, null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.WriteLine("{0} failed: {1}: {2}", command.GetCustomAttribute<CommandMethodAttribute>().GlobalName, ex.InnerException.GetType(), ex.InnerException.Message);
                    }
                }
                Console.Write("Command: ");
            }
            Console.WriteLine();
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                System.Windows.Forms.Application.Run(System.Windows.Forms.Application.OpenForms[0]);
            }
            return 0;
        }
    }
}
