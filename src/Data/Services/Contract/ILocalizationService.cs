/*
 * Declares two lookups: a formatted template found by key and filled with arguments, and an email
 * body and subject pair built for a language from optional dynamic data.
 */
using System.Collections.Generic;

namespace Data.Services.Contract
{
    public interface ILocalizationService
    {
        string GetLocalizedTemplate(string key, params object[] args);
        (string emailBody, string emailSubject) GetLocalizedEmailTemplate(
            string templateContent,
            string subject,
            string language,
            Dictionary<string, string> dynamicData = null);
    }
}
