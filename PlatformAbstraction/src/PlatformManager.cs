/*
 * Loads one platform assembly from the application's base directory and creates implementations of
 * the abstract platform classes from it by reflection. Initialize must run before any
 * GetClassInstance call, and GetClassInstance builds a new object each time. GetKeyMouseSimulator
 * keeps the first simulator it gets.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
namespace PlatformAbstraction;

/// <summary>
/// Platform Manager.
/// </summary>
public class PlatformManager
{
    private static Assembly? assembly = null;
    private static volatile KeyMouseSimulator _keyMouseSimulator;
    private static readonly object lockObject = new object();

    /// <summary>This OS's platform assembly, the one Initialize loads from beside the exe.</summary>
    public static string PlatformAssemblyName =>
        OperatingSystem.IsWindows() ? "PlatformWindows.dll" : OperatingSystem.IsMacOS() ? "PlatformMac.dll" : "PlatformLinux.dll";

    public static void Initialize(string assemblyName)
    {
        assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, assemblyName));

        if (assembly == null)
        {
            throw new Exception("Failed to load the assembly, name=" + assemblyName);
        }
    }

    /// <summary>
    /// Matches every non-abstract type in the assembly that is assignable to T. Zero or several
    /// matches throw, and the single match needs a public parameterless constructor.
    /// </summary>
    public static T GetClassInstance<T>()
    {
        var subclasses = assembly.GetTypes()
                                 .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract)
                                 .ToList();
        if (subclasses.Count == 0)
        {
            throw new InvalidOperationException("No subclass of BaseClass found in the provided assembly.");
        }
        else if (subclasses.Count > 1)
        {
            throw new InvalidOperationException("Multiple subclasses of BaseClass found. Specify which one to use.");
        }

        var subclassType = subclasses.First();
        return (T)Activator.CreateInstance(subclassType);
    }

    public static KeyMouseSimulator GetKeyMouseSimulator()
    {
        if (_keyMouseSimulator == null)
        {
            // The recheck under the lock stops two threads that both saw null from each creating a
            // simulator.
            lock (lockObject)
            {
                if (_keyMouseSimulator == null)
                {
                    _keyMouseSimulator = KeyMouseSimulator.GetInstance();
                }
            }
        }

        return _keyMouseSimulator;
    }
}
