using System.Text;

namespace Data.Utility.Helpers;

public static class SpaceBeforeCapitalLetter
{
    /// <summary>Shows an enum name as words: "PreferNotToSay" becomes "Prefer Not To Say".</summary>
    public static string AddSpaceBeforeCapitalLetter(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        var result = new StringBuilder(text.Length * 2);
        for (var i = 0; i < text.Length; i++)
        {
            if (i > 0 && char.IsUpper(text[i]) && !char.IsUpper(text[i - 1]))
                result.Append(' ');
            result.Append(text[i]);
        }
        return result.ToString();
    }
}
