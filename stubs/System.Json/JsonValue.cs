// Stand-in for the System.Json package: parses with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonValue
    {
        private JsonValue()
        {
        }

        // Throws FormatException when the text is not JSON
        public static JsonValue Parse(string jsonString)
        {
            try
            {
                JToken.Parse(jsonString);
            }
            catch (JsonReaderException e)
            {
                throw new FormatException(e.Message, e);
            }
            return new JsonValue();
        }
    }
}
