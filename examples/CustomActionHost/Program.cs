// Does the host's part of Windows Installer for one custom action:
//   mono CustomActionHost.exe <custom action assembly> <action name> [PROPERTY=VALUE ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace CustomActionHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 means bad usage or no such action; 1 means the action returned anything
            // but Success.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CustomActionHost.exe <custom action assembly> <action name> [PROPERTY=VALUE ...]");
                return 2;
            }

            // Searches the public static methods of every type in the assembly and takes the first
            // one named args[1] that carries CustomActionAttribute.
            var action = Assembly.LoadFrom(args[0]).GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == args[1] && m.IsDefined(typeof(CustomActionAttribute)));
            if (action == null)
            {
                Console.Error.WriteLine($"No custom action named {args[1]} in {args[0]}");
                return 2;
            }

            var properties = new SortedDictionary<string, string>(StringComparer.Ordinal);
            var session = new Session(properties);
            foreach (var pair in args.Skip(2))
            {
                var eq = pair.IndexOf('=');
                // Splits at the first '=', so A=b=c sets A to b=c, while A= passes an empty value,
                // which the session setter treats as removing A.
                session[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }

            // The session is the action's only argument; an exception thrown by the action arrives
            // here wrapped in TargetInvocationException.
            var result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine($"ActionResult: {result}");
            foreach (var property in properties)
                Console.WriteLine($"{property.Key}={property.Value}");
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
