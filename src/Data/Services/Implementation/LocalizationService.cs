/*
 * Loads localized email text from the "EmailTemplate" resources of this assembly and fills in
 * template placeholders from a dictionary. All-caps keys replace single-brace tokens such as
 * {NAME}, after resolving any double-brace tokens inside their own value. Camel-case keys replace
 * double-brace tokens such as {{userName}}. Keys matching neither pattern, for example ones with
 * digits, are ignored.
 */
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.Extensions.Localization;
using Models.Dto;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using static System.Net.Mime.MediaTypeNames;

namespace Data.Services.Implementation
{
    public class LocalizationService : ILocalizationService
    {
        private readonly IStringLocalizer _localizer;

        public LocalizationService(IStringLocalizerFactory factory)
        {
            var type = typeof(LocalizationService);
            var assemblyName = new AssemblyName(type.GetTypeInfo().Assembly.FullName);
            // The localizer is bound once here to base name "EmailTemplate" in the assembly that
            // holds this class.
            _localizer = factory.Create("EmailTemplate", assemblyName.Name);
        }

        public string GetLocalizedTemplate(string key, params object[] args)
        {
            // With args, the indexer formats the found resource string with them as
            // composite-format arguments.
            return _localizer[key, args];
        }

        public (string emailBody, string emailSubject) GetLocalizedEmailTemplate(string templateContent,string subject, string language, Dictionary<string, string>? dynamicData = null)
        {
            // The localizer looks up resources by CurrentUICulture, so this must come before the
            // subject lookup. The culture stays changed for the rest of this execution flow.
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(language);
            // When no resource matches, the localizer returns the key itself, so an unlocalized
            // subject passes through unchanged.
            subject = _localizer[subject];

            if (dynamicData != null)
            {
                foreach (string key in dynamicData.Keys)
                {
                    var value=string.IsNullOrEmpty(dynamicData[key])?"":dynamicData[key];
                    if (IsAllCaps(key))
                    {
                        if (value.Contains("{{"))
                        {
                            // Example: with {"userName":"Ann","GREETING":"Hi {{userName}}"}, the
                            // GREETING value becomes "Hi Ann" before "{GREETING}" is replaced.
                            // Nested names missing from the dictionary stay as literal "{{name}}".
                            var matches = Regex.Matches(value, @"\{{2}(.*?)}{2}");
                            foreach (Match nestedKey in matches)
                            {
                                var nestedKeyValue = nestedKey.Groups[1].Value;
                                if (dynamicData.ContainsKey(nestedKeyValue))
                                {
                                    value = value.Replace("{{" + nestedKeyValue + "}}", dynamicData[nestedKeyValue]);
                                }
                            }

                        }
                        templateContent = templateContent.Replace("{" + key + "}", value);
                    }
                    else if (IsCamelCase(key))
                    {
                        templateContent = templateContent.Replace("{{" + key + "}}",value);
                    }
                }
            }
            return (templateContent, subject);
        }

        private static bool IsAllCaps(string input)
        {
            // "USER_NAME" matches; "User", "A1" and the empty string do not.
            return Regex.IsMatch(input, @"^[A-Z_]+$");
        }
        private static bool IsCamelCase(string input)
        {
            // "userName", "a" and "userID" match; "UserName", "user_name" and "user2" do not.
            return Regex.IsMatch(input, @"^[a-z]+(?:[A-Z][a-z]*)*$");
        }
    }




}
