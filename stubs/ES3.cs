// Stand-in for Easy Save 3 (ES3): each save file is a JSON object of keys on disk.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ES3
{
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static T Load<T>(string key, string filePath) => Read(filePath)[key].Deserialize<T>();

    public static void Save<T>(string key, T value, string filePath)
    {
        JsonObject data = Read(filePath);
        data[key] = JsonSerializer.SerializeToNode(value);
        File.WriteAllText(filePath, data.ToJsonString());
    }

    private static JsonObject Read(string filePath)
        => File.Exists(filePath) ? JsonNode.Parse(File.ReadAllText(filePath)).AsObject() : new JsonObject();
}
