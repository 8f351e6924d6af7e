using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;

namespace ChannelPackager.Tests
{
    /// <summary>
    /// Private members are reached by name. Renaming one in the form breaks the tests only when
    /// they run.
    /// </summary>
    internal static class TestSupport
    {
        public static string NewFolder()
        {
            // Each call gives a new unique folder under the temp path; nothing here removes it.
            string folder = Path.Combine(Path.GetTempPath(), "cp-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Rethrows the inner exception with its own stack, so tests see the real error.
            // Throw() never returns; the throw after it only satisfies the compiler.
            try
            {
                return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static void WritePng(string path, Color color)
        {
            // An 8×8 image of one color saved as PNG whatever the file extension; the ".jpg" case
            // relies on this.
            using (Bitmap bitmap = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        // Compiles a channel (.plugin) against ChannelPackager.exe, the assembly that holds the plugin API stand-in.
        public static string CompileChannel(string folder, string fileName, string source, string resource = null)
        {
            // Builds against the assembly that holds PluginInfo plus three framework assemblies.
            // Only the first compile error is reported.
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = Path.Combine(folder, fileName);
            parameters.ReferencedAssemblies.Add(typeof(MediaMallTechnologies.PlayOn.Plugin.PluginInfo).Assembly.Location);
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Drawing.dll");
            parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            if (resource != null)
                parameters.EmbeddedResources.Add(resource);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            if (results.Errors.HasErrors)
                throw new InvalidOperationException(results.Errors[0].ToString());
            return parameters.OutputAssembly;
        }
    }
}
