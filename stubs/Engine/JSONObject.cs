// Stand-in for the JSONObject library (a JSON tree with str/keys/list fields): parsed with System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// One JSON value. Objects keep their keys in document order in <see cref="keys"/> and their values
/// in <see cref="list"/> (same positions); arrays keep their elements in <see cref="list"/>.
/// <see cref="str"/> is set only for JSON strings (unescaped). Text that is empty or not JSON gives
/// a null value, without an exception.
/// </summary>
public class JSONObject
{
    private enum Kind { Null, String, Number, Bool, Object, Array }

    private Kind kind = Kind.Null;
    private string numberText;
    private bool boolValue;

    /// <summary>The keys of an object, in order; null for any other value.</summary>
    public List<string> keys;
    /// <summary>The values of an object or the elements of an array; null for any other value.</summary>
    public List<JSONObject> list;
    /// <summary>The text of a JSON string; null for any other value.</summary>
    public string str;

    /// <summary>A null value; it becomes an array on Add and an object on AddField.</summary>
    public JSONObject()
    {
    }

    public JSONObject(string text)
    {
        Parse(text);
    }

    /// <summary>maxDepth -2 means no limit; the parser is never strict about depth or excess levels here.</summary>
    public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        Parse(text);
    }

    /// <summary>Elements of an array or fields of an object; -1 for any other value.</summary>
    public int Count
    {
        get { return list == null ? -1 : list.Count; }
    }

    /// <summary>The element (or, for an object, the field value) at that position; null when out of range.</summary>
    public JSONObject this[int index]
    {
        get
        {
            if (list == null || index < 0 || index >= list.Count)
            {
                return null;
            }
            return list[index];
        }
    }

    /// <summary>The field of an object; null when it is missing or this is not an object.</summary>
    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    public JSONObject GetField(string name)
    {
        if (kind != Kind.Object)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    /// <summary>Adds a string field (a null text adds a JSON null). Turns a non-object into an object.</summary>
    public void AddField(string name, string value)
    {
        AddField(name, value == null ? new JSONObject() : StringValue(value));
    }

    /// <summary>Adds a field after the existing ones (an existing key is not replaced). Turns a non-object into an object.</summary>
    public void AddField(string name, JSONObject value)
    {
        if (kind != Kind.Object)
        {
            List<JSONObject> old = kind == Kind.Array ? list : new List<JSONObject>();
            MakeContainer(Kind.Object);
            list = old;
            keys = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                keys.Add(i.ToString(CultureInfo.InvariantCulture));
            }
        }
        keys.Add(name);
        list.Add(value ?? new JSONObject());
    }

    /// <summary>Appends an element. Turns a value that is not an array or object into an empty array first.</summary>
    public void Add(JSONObject value)
    {
        if (kind == Kind.Object)
        {
            AddField(list.Count.ToString(CultureInfo.InvariantCulture), value);
            return;
        }
        if (kind != Kind.Array)
        {
            MakeContainer(Kind.Array);
            list = new List<JSONObject>();
        }
        list.Add(value ?? new JSONObject());
    }

    /// <summary>Compact JSON: strings quoted and escaped, numbers as they were written, true/false, null.</summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    private void MakeContainer(Kind newKind)
    {
        kind = newKind;
        str = null;
        numberText = null;
        boolValue = false;
        keys = null;
    }

    private static JSONObject StringValue(string value)
    {
        JSONObject j = new JSONObject();
        j.kind = Kind.String;
        j.str = value;
        return j;
    }

    private void Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        JsonDocumentOptions options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = 256,
        };
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(text, options))
            {
                Fill(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            // Not JSON: the value stays null.
        }
        catch (System.ArgumentException)
        {
            // Not JSON: the value stays null.
        }
    }

    private void Fill(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                kind = Kind.Object;
                keys = new List<string>();
                list = new List<JSONObject>();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    JSONObject child = new JSONObject();
                    child.Fill(p.Value);
                    keys.Add(p.Name);
                    list.Add(child);
                }
                break;
            case JsonValueKind.Array:
                kind = Kind.Array;
                list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    JSONObject child = new JSONObject();
                    child.Fill(item);
                    list.Add(child);
                }
                break;
            case JsonValueKind.String:
                kind = Kind.String;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                kind = Kind.Number;
                numberText = e.GetRawText();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                kind = Kind.Bool;
                boolValue = e.ValueKind == JsonValueKind.True;
                break;
            default:
                kind = Kind.Null;
                break;
        }
    }

    private void Write(StringBuilder sb)
    {
        switch (kind)
        {
            case Kind.String:
                WriteString(sb, str);
                break;
            case Kind.Number:
                sb.Append(numberText);
                break;
            case Kind.Bool:
                sb.Append(boolValue ? "true" : "false");
                break;
            case Kind.Array:
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    list[i].Write(sb);
                }
                sb.Append(']');
                break;
            case Kind.Object:
                sb.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    WriteString(sb, keys[i]);
                    sb.Append(':');
                    list[i].Write(sb);
                }
                sb.Append('}');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}
