/*
 * Reads keys from LitJson data without throwing on absent keys: a lookup on null data, on
 * non-object data or for a missing key yields null or the caller's default.
 */
using LitJson;

public class JsonDAT {
    private readonly JsonData data;

    public JsonDAT(JsonData data) {
        this.data = data;
    }

    public bool HasKey(string key) {
        return data != null && data.IsObject && data.ContainsKey(key);
    }

    public JsonData GetObject(string key) {
        return HasKey(key) ? data[key] : null;
    }

    public int GetInt(string key, int def) {
        JsonData value = GetObject(key);
        // A value stored as another type, such as the string "5", also gives def.
        return value != null && value.IsInt ? (int)value : def;
    }

    public string GetString(string key, string def) {
        JsonData value = GetObject(key);
        return value != null ? value.ToString() : def;
    }
}
