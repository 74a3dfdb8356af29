// Replacement of the JSONObject helper: only the members that the scripts call. Parsing and
// writing are handed on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    readonly JToken token;

    public JSONObject() : this(new JObject()) { }

    JSONObject(JToken token)
    {
        this.token = token;
    }

    /// <summary>Text that is not JSON gives a null value, as the helper never throws.</summary>
    public static JSONObject Create(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        try
        {
            return new JSONObject(JToken.Parse(text));
        }
        catch (JsonReaderException)
        {
            return new JSONObject(JValue.CreateNull());
        }
    }

    public void AddField(string name, string value) { Add(name, value); }
    public void AddField(string name, int value) { Add(name, value); }
    public void AddField(string name, bool value) { Add(name, value); }
    public void AddField(string name, JSONObject value) { Add(name, value.token); }

    void Add(string name, JToken value)
    {
        ((JObject)token)[name] = value;
    }

    /// <summary>Null when the field is absent.</summary>
    public JSONObject this[string name]
    {
        get
        {
            JToken value = token is JObject o ? o[name] : null;
            return value == null ? null : new JSONObject(value);
        }
    }

    /// <summary>An array's item, or an object's field value, by position.</summary>
    public JSONObject this[int index]
    {
        get { return new JSONObject(token is JObject o ? o.Properties().ElementAt(index).Value : token[index]); }
    }

    public int Count { get { return token is JContainer c ? c.Count : 0; } }
    public List<string> keys { get { return ((JObject)token).Properties().Select(p => p.Name).ToList(); } }

    /// <summary>A string value, else null.</summary>
    public string str
    {
        get { return token.Type == JTokenType.String ? (string)token : null; }
        set { ((JValue)token).Value = value; }
    }

    public int n { get { return (int)token; } }
    public float f { get { return (float)token; } }
    public bool b { get { return (bool)token; } }

    public JSONObject Copy()
    {
        return new JSONObject(token.DeepClone());
    }

    public override string ToString()
    {
        return token.ToString(Formatting.None);
    }
}
