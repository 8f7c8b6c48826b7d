// Stand-in for the framework's translation lookup: plain English text made from a member's name,
// e.g. ShowDisabled reads "Show disabled" and Change_Money "Change money".
using System.Runtime.CompilerServices;
using System.Text;

namespace ALBELOR.MUI;

public static class Texts
{
    /// <summary>The English text of the calling member.</summary>
    public static string Of([CallerMemberName] string member = "")
    {
        var sb = new StringBuilder();
        for (int i = 0; i < member.Length; i++)
        {
            char c = member[i];
            if (c == '_') { sb.Append(' '); continue; }
            bool wordStart = i > 0 && char.IsUpper(c) && (char.IsLower(member[i - 1]) || i + 1 < member.Length && char.IsLower(member[i + 1]));
            if (wordStart && sb.Length > 0 && sb[^1] != ' ') sb.Append(' ');
            sb.Append(sb.Length == 0 ? char.ToUpperInvariant(c) : char.IsUpper(c) && i + 1 < member.Length && char.IsUpper(member[i + 1]) ? c : char.ToLowerInvariant(c));
        }
        return sb.ToString().Replace("  ", " ");
    }

    /// <summary>The text of a member that takes one value, e.g. Add2(x) reads "Add x".</summary>
    public static string With(object? value, [CallerMemberName] string member = "")
        => Of(member.TrimEnd('2')) + " " + value;
}
