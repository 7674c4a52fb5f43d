/*
 * Serializable set of key–value texts for one language, with its name and ID.
 */
using System.Collections.Generic;

[System.Serializable]
public class Language
{
    public string languageString;
    public int languageID;
    public List<TextKeyValue> textKeyValueList = new List<TextKeyValue>();
}
