using System;
using System.IO;
using System.Reflection;

namespace ValdeVo.Sample.Tests
{
    /// <summary>Reaches the program's internal classes as the program itself uses them.</summary>
    static class Helpers
    {
        static readonly Assembly program = typeof(InputQueue).Assembly;

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdfa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static object Config(params string[] args)
        {
            return Activator.CreateInstance(program.GetType("ValdeVo.Sample.CommonConfig"),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { args, false }, null);
        }

        public static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name).GetValue(obj);
        }
    }
}
