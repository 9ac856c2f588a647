// Stand-in for the shared framework (see README.md): the small abstractions that both services
// call, written from their callers.
using System;
using System.Text;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public class ValidationException : Exception
    {
        private ValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static ValidationException GetNew(string message, Exception innerException)
            => new ValidationException(message, innerException);
    }

    public interface ICrypter
    {
        string Decrypt(string encodedString);
    }

    /// <summary>
    /// A plain reversible encoding (Base64 of the UTF-8 text), enough for a stand-in.
    /// </summary>
    internal class Crypter : ICrypter
    {
        public string Decrypt(string encodedString) => Encoding.UTF8.GetString(Convert.FromBase64String(encodedString));
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string section) => Section = section;

        public string Section { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class LongExtensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime UnixTimeToDateTime(this long value) => DateTimeOffset.FromUnixTimeSeconds(value).UtcDateTime;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Hosting
{
    /// <summary>
    /// What RegisterHostController takes: a controller of the framework's hosting.
    /// </summary>
    public interface IHostedController
    {
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    /// <summary>
    /// Writes to the console with time and level.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Warn(string message, Exception exception) => Write("WARN", message + " " + Describe(exception));

        public static void Warn(Exception exception) => Write("WARN", Describe(exception));

        public static void Error(string message) => Write("ERROR", message);

        private static string Describe(Exception exception)
            => exception == null ? "" : $"{exception.GetType().Name}: {exception.Message}" + (exception.InnerException == null ? "" : " ---> " + Describe(exception.InnerException));

        private static void Write(string level, string message)
            => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Mapping
{
    public interface IMapperConfig
    {
    }

    public interface IMapperResolver
    {
        T Map<T>(object source);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference
{
    public class GeographyPoint
    {
        public GeographyPoint()
        {
        }

        public GeographyPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>
    /// The first tick comes after DueTime, the next ones every Period.
    /// </summary>
    public class TimerOptions
    {
        public TimeSpan DueTime { get; set; }

        public TimeSpan Period { get; set; }
    }
}
