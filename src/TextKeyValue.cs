/// <summary>
/// Serializable pair of a text key and its localized value.
/// </summary>
[System.Serializable]
public class TextKeyValue
{
    public string key;
    public string value;
}
