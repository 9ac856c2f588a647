// Stand-in for the shared framework (see README.md): JSON over Newtonsoft.Json and the file
// helper.
using System;
using System.IO;
using Braroro.Elvovia.Libs.IO;
using Newtonsoft.Json;

namespace Braroro.Elvovia.Libs.IO
{
    public interface IFileHelper
    {
        bool TryWriteToFile(string text, string path, out Exception e);
    }

    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// A relative path lands under the working folder; a '\' is taken as a folder separator.
        /// </summary>
        public bool TryWriteToFile(string text, string path, out Exception e)
        {
            e = null;
            try
            {
                var fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllText(fullPath, text);
                return true;
            }
            catch (Exception ex)
            {
                e = ex;
                return false;
            }
        }
    }
}

namespace Braroro.Elvovia.Libs.Serialization
{
    public interface IJsonSerializer
    {
        bool TryDeserialize<T>(string text, out T value, out Exception e);

        bool TrySerializeFile(string path, object value, out Exception e);

        string Serialize(object value);

        T Deserialize<T>(string text);
    }

    public class JsonSerializer : IJsonSerializer
    {
        private readonly IFileHelper fileHelper;

        public JsonSerializer(IFileHelper fileHelper) => this.fileHelper = fileHelper;

        public bool TryDeserialize<T>(string text, out T value, out Exception e)
        {
            value = default;
            e = null;
            try
            {
                value = Deserialize<T>(text);
                return true;
            }
            catch (Exception ex)
            {
                e = ex;
                return false;
            }
        }

        public bool TrySerializeFile(string path, object value, out Exception e) => fileHelper.TryWriteToFile(Serialize(value), path, out e);

        public string Serialize(object value) => JsonConvert.SerializeObject(value);

        public T Deserialize<T>(string text) => JsonConvert.DeserializeObject<T>(text);
    }
}
