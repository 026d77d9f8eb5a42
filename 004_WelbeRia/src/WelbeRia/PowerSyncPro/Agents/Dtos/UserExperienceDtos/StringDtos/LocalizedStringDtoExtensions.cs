/*
 * Turns a LocalizedStringDto into text or HTML for a chosen culture. ToReplacedString fills
 * {Token} placeholders with property values of a caller's object. ToHtmlFromMarkdownString
 * rewrites ((text)(target)) links into standard markdown and renders the result with Markdig.
 * ToHtmlFromReplacedMarkdownString rewrites the links first, then fills tokens, then renders. Both
 * HTML paths put a fixed style block in front of the output.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;
using Markdig;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos
{
    public static class LocalizedStringDtoExtensions
    {
        /// <summary>
        /// The lazy quantifier makes "{A} and {B}" give two matches instead of one match that spans
        /// both.
        /// </summary>
        private const string TokenExpression = @"\{(.+?)\}";
        /// <summary>
        /// Matches the ((text)(target)) link form, capturing each part lazily.
        /// </summary>
        private const string MarkDownLinkExpression = @"\(\((.+?)\)\((.+?)\)\)";
        private static Regex _tokenRegex = new Regex(TokenExpression);
        private static Regex _linkRegex = new Regex(MarkDownLinkExpression);

        public static string ToReplacedString<T>(this LocalizedStringDto localizedString, T mergeObject, CultureInfo cultureInfo = null) where T: class
        {
            var str = localizedString.Get(cultureInfo);
            return ReplaceTokens<T>(str, mergeObject);
        }

        public static string ToHtmlFromMarkdownString(this LocalizedStringDto localizedString, CultureInfo cultureInfo = null)
        {
            var str = localizedString.Get(cultureInfo);
            var html = Markdown.ToHtml(ToReformattedMarkDown(str));
            return html.ApplyDefaultStyle();
        }

        public static string ToHtmlFromReplacedMarkdownString<T>(this LocalizedStringDto localizedString, T mergeObject, CultureInfo cultureInfo = null) where T: class
        {
            var str = localizedString.Get(cultureInfo);
            // The links are rewritten before tokens are filled, so a merged value that contains
            // link syntax is not converted.
            str = ToReformattedMarkDown(str);
            var replacedStr = str.ReplaceTokens<T>(mergeObject);
            var html = Markdown.ToHtml(replacedStr);
            return html.ApplyDefaultStyle();
        }

        /// <summary>
        /// Puts a style element in front of the HTML, setting a 16px Segoe UI font on a white
        /// background.
        /// </summary>
        private static string ApplyDefaultStyle(this string str)
        {
            return @"
<style>
    html {
        font-size: 16px;
        background:#fff;
        font-family: Segoe UI;
    }
</style>
" + str;
        }

        /// <summary>
        /// Example: "((Help)(page))" turns "((" into "[", ")(" into "](" and "))" into ")", giving
        /// "[Help](page)". Each Replace changes every identical occurrence, so a repeated link is
        /// rewritten on its first match.
        /// </summary>
        private static string ToReformattedMarkDown(this string str)
        {
            MatchCollection matches = _linkRegex.Matches(str);
            foreach (Match match in matches)
            {
                var newStr = match.Value.Replace("((", "[").Replace(")(", "](").Replace("))", ")");
                str = str.Replace(match.Value, newStr);
            }
            return str;
        }

        private static string ReplaceTokens<T>(this string str, T mergeObject) where T: class
        {
            var tokenMatches = _tokenRegex.Matches(str);
            // The property list is loaded by reflection once, and only if the string contains at
            // least one token.
            PropertyInfo[] objProperies = null;
            
            foreach (Match match in tokenMatches)
            {
                if (objProperies == null)
                {
                    objProperies = typeof(T).GetProperties();
                }
                
                var found = false;
                
                foreach (var prop in objProperies)
                {
                    var attr = prop.GetCustomAttribute<LocalizedStringTokenAttribute>();

                    // The token name is the match with its braces removed, compared
                    // case-sensitively to TokenName. For example, {Name} matches
                    // [LocalizedStringToken("Name")].
                    if (attr == null || attr.TokenName != match.Value.Replace("{", string.Empty).Replace("}", string.Empty)) continue;

                    // A date value is parsed back from its ToString output and written again in
                    // the current culture's default date format.
                    if (prop.PropertyType == typeof(DateTime) ||
                        prop.PropertyType == typeof(DateTimeOffset) ||
                        prop.PropertyType == typeof(DateTimeKind))
                    {
                        var dt = DateTime.Parse(prop.GetValue(mergeObject).ToString());
                        str = str.Replace(match.Value, dt.ToString());
                    }
                    else if (prop.GetValue(mergeObject) != null)
                    {
                        str = str.Replace(match.Value, prop.GetValue(mergeObject)?.ToString());
                    }
                    else
                    {
                        // A null value leaves the token visible in the output, wrapped in question
                        // marks, for example ?{Name}?.
                        str = str.Replace(match.Value, $"?{match.Value}?");
                    }
                    
                    found = true;
                    
                    break;
                }
                
                if (!found)
                {
                    // When no property has the token's name, every brace left in the string
                    // becomes a square bracket, so {Unknown} becomes [Unknown].
                    str = str.Replace("{", "[").Replace("}", "]");
                }
            }
            
            return str;
        }
    }
}
