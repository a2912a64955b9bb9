// Stand-in for Unity's Debug, Application.systemLanguage, Screen, Resources and the plain stand-ins for
// textures, materials and physics: they hold what is set on them; nothing is rendered and no ray hits anything.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message) { lock (gate) Console.WriteLine(prefix + message); }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogException(Exception exception) => Write("[Exception] ", exception);
    }

    public enum SystemLanguage
    {
        Arabic = 1, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15,
        Greek = 16, Italian = 21, Japanese = 22, Korean = 23, Norwegian = 26, Polish = 27, Portuguese = 28, Russian = 30,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39,
        ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 43,
    }

    public static class Application
    {
        /// The language of the process's current UI culture, named as Unity names it.
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                string n = c.Name;
                if (n == "zh" || n.StartsWith("zh-"))
                    return n.Contains("Hant") || n.EndsWith("-TW") || n.EndsWith("-HK") || n.EndsWith("-MO")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (c.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
                while (!c.Parent.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
                return Enum.TryParse(c.EnglishName, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
            }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Resources
    {
        /// Every live object of the type, active or not (scene objects and assets alike).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>(true).ToArray();
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        static Texture2D white;
        public static Texture2D whiteTexture => white ??= new Texture2D { name = "UnityWhite" };
    }

    public class Material : Object { }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// No colliders exist in the stand-in world, so no ray hits anything.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => false;
    }
}
