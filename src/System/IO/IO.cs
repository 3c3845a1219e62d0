/*
 * Static helpers for files beside an assembly and for JSON files. getDllFolder and getDllPath find
 * an assembly's file, and fall back to the assembly that holds this class when none is given.
 * saveJson and loadJson turn objects into JSON text and back through JsonFx. Both go through the
 * two factory methods at the end, so any change to the JSON format belongs there.
 */
using System.Drawing;
using System.Reflection;
using JsonFx.AddOns;
using JsonFx.Json;
using JsonFx.Serialization;

namespace System.IO
{
    public static class IO
    {
        public static DirectoryInfo getDllFolder(Assembly assembly = null)
        {
            return new FileInfo(getDllPath(assembly ?? Assembly.GetExecutingAssembly())).Directory;
        }

        public static string getDllPath(Assembly assembly)
        {
            return assembly.Location;
        }

        public static string getDllVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static Image loadImageInDllFolder(string fileName, Assembly assembly)
        {
            return Image.FromFile(getDllFolder(assembly).getChild(fileName).fullPath());
        }

        public static void saveJson(FileInfo file, object content)
        {
            file.parent().Create();
            // The parent folder is created first because File.WriteAllText throws when the folder
            // is missing; Create does nothing when the folder already exists.
            File.WriteAllText(file.fullPath(), newDefaultJsonWriter().Write(content));
        }

        public static T loadJson<T>(FileInfo file)
        {
            return newDefaultJsonReader().Read<T>(File.ReadAllText(file.fullPath()));
        }

        public static string encodeToSaveFilePath(FileInfo file)
        {
            // EscapeDataString percent-encodes every character outside the unreserved set, so C:\a
            // b becomes C%3A%5Ca%20b.
            return Uri.EscapeDataString(file.fullPath());
        }

        public static JsonReader newDefaultJsonReader()
        {
            return new JsonReader();
        }

        public static JsonWriter newDefaultJsonWriter()
        {
            return new JsonWriter(new DataWriterSettings(new SkipNullJsonResolverStrategy()));
        }
    }
}
