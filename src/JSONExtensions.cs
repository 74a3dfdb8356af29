/// <summary>
/// A message travels as "Event|json", so the characters that the line cannot carry are sent as plain tokens.
/// '%' is sent as a token too, so that turning the tokens back gives the original text.
/// </summary>
public static class JSONExtensions
{
    private static readonly string[,] tokens = { { "%", "%25" }, { "|", "%7C" }, { "\"", "%22" }, { "\\", "%5C" }, { "\n", "%0A" }, { "\r", "%0D" } };

    public static void RemoveBadChars(JSONObject json)
    {
        Replace(json, true);
    }

    public static void ParseBadChars(JSONObject json)
    {
        Replace(json, false);
    }

    private static void Replace(JSONObject json, bool remove)
    {
        for (int i = 0; i < json.Count; i++)
        {
            JSONObject value = json[i];
            if (value.str == null)
            {
                Replace(value, remove);
                continue;
            }

            string text = value.str;
            int count = tokens.GetLength(0);
            for (int t = 0; t < count; t++)
            {
                text = remove ? text.Replace(tokens[t, 0], tokens[t, 1]) : text.Replace(tokens[count - 1 - t, 1], tokens[count - 1 - t, 0]);
            }
            value.str = text;
        }
    }
}
