using System;
using System.Text;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    public static class JsonTools
    {
        /// <summary>The object as UTF-8 JSON (no byte order mark); false, logged, if it can't be written.</summary>
        public static bool Save(object obj, out byte[] data, Formatting formatting, params JsonConverter[] converters)
        {
            try
            {
                data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, formatting, converters));
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log(nameof(JsonTools), e);
                data = null;
                return false;
            }
        }
    }
}
