/*
 * Builds localized HTML notification mails for a share and sends them through SharePoint.
 * GenerateAndSendMail is the main path: it validates the recipient string, joins a subject from
 * one localized string per language, asks GenerateMail for one body block per language and passes
 * the result to SendMessage. GenerateMail picks a per-template builder, and each builder fills
 * placeholders in an HTML template from ResourceService with localized strings and share data. The
 * blocks are then wrapped in the base template. SendNotificationToOwner reuses this path with the
 * share owner's e-mail as the recipient.
 */
using Quabeno.TalviNia.Data;
using Quabeno.TalviNia.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net.Mail;

namespace Quabeno.TalviNia.Services
{
    public static class NotificationService
    {
        /// <summary>
        /// Languages are processed in the order given, so the first language's block appears at the
        /// top of the mail. An empty languages array yields the base template with {Mails} replaced
        /// by an empty string.
        /// </summary>
        public static string GenerateMail(SPWeb web, NotificationTemplate template,
           ShareEntity share, string additionalMessage, string[] newFiles, params int[] languages)
        {
            // A slot stays null for a template value the switch does not handle. Null concatenated
            // with "<br/>" adds just the break, so such a language contributes an empty block.
            var mails = new string[languages.Length];

            for (var i = 0; i < languages.Length; i++)
            {
                var languageCode = languages[i];

                switch (template)
                {
                    case NotificationTemplate.FilesWereShared:
                        mails[i] = GenerateLocalizedShareWasCreatedMail(web, share, additionalMessage, languageCode);
                        break;
                    case NotificationTemplate.ShareLimitReached:
                        // The limit-reached builder gets an empty reason, and neither the
                        // additional message nor the file list is used for this template.
                        mails[i] = GenerateLocalizedLimitReachedMail(web, share, string.Empty, languageCode);
                        break;
                    case NotificationTemplate.UploadNotification:
                        mails[i] = GenerateLocalizedFileActionMail(web, share, newFiles, languageCode, true);
                        break;
                    case NotificationTemplate.DownloadNotification:
                        mails[i] = GenerateLocalizedFileActionMail(web, share, newFiles, languageCode, false);
                        break;
                    default:
                        break;
                }
            }

            var mailBody = string.Empty;

            // Every block, including the last, is followed by a <br/>, so two languages give
            // "A<br/>B<br/>".
            foreach (var mail in mails)
                mailBody += mail + "<br/>";

            return ResourceService.GetMailTemplateBase().Replace("{Mails}", mailBody);
        }

        /// <summary>
        /// Returns false without sending when the recipient string yields no addresses; otherwise
        /// it returns SendMessage's result. VerfiyRecipients is called with ingnoreInvalid false,
        /// so one malformed address in the list cancels the whole send.
        /// </summary>
        public static bool GenerateAndSendMail(
           SPWeb web,
           NotificationTemplate template,
           ShareEntity sharedFolder,
           string recipients,
           string additionalMessage,
           string[] newFiles,
           string from,
           params int[] languages)
        {
            // validate recipients first
            var addresses = VerfiyRecipients(recipients, false);

            // there are valid addresses
            if (addresses.Length != 0)
            {
                // The subject stays empty for a template value not listed below.
                var mailTitle = string.Empty;

                switch (template)
                {
                    case NotificationTemplate.ShareLimitReached:
                        mailTitle = GenerateMailSubject("Mails_Reason_LimitHasBeenReached",
                            languages);
                        break;
                    case NotificationTemplate.FilesWereShared:
                        mailTitle = GenerateMailSubject("Mails_Subject_Share_Created",
                            languages);
                        break;
                    case NotificationTemplate.UploadNotification:
                        mailTitle = GenerateMailSubject("Mails_Subject_FilesUploaded",
                            languages);
                        break;
                    case NotificationTemplate.DownloadNotification:
                        mailTitle = GenerateMailSubject("Mails_Subject_FilesDownloaded",
                            languages);
                        break;
                }

                // The same languages array drives both the subject and the body, so both list the
                // languages in the same order.
                var mailBody = GenerateMail(web, template, sharedFolder, additionalMessage, newFiles, languages);

                return SendMessage(web, addresses, mailTitle, mailBody, from);
            }

            return false;
        }

        /// <summary>
        /// Returns false when the entity or its owner is null. The owner's Email is passed as the
        /// recipient string, so an empty or invalid address makes GenerateAndSendMail return false.
        /// No additional message is added, and the empty from value sends SendMessage down the
        /// overload without custom headers.
        /// </summary>
        public static bool SendNotificationToOwner(
            SPWeb web,
            ShareEntity entity,
            NotificationTemplate template,
            string[] newFiles,
            params int[] languages)
        {
            // null-check of email is done in GenerateAndSendMail
            if (entity != null)
            {
                var owner = entity.GetOwner(web);

                if (owner != null)
                {
                    var additionalMessage = string.Empty;

                    return GenerateAndSendMail(web,
                        template,
                        entity,
                        owner.Email,
                        additionalMessage,
                        newFiles,
                        string.Empty,
                        languages);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for null or empty recipients; otherwise it returns the boolean from
        /// SPUtility.SendEmail.
        /// </summary>
        public static bool SendMessage(SPWeb web, string[] recipients, string subject, string body, string from)
        {
            if (recipients != null && recipients.Length != 0)
            {
                // Gives a "; "-separated string with a trailing separator when there are two or
                // more addresses.
                var recipientString = ResolveMailAddresses(recipients);

                if (!string.IsNullOrEmpty(from))
                {
                    // When a sender is given, explicit headers set both from and reply-to to it
                    // and mark the body as UTF-8 HTML.
                    var smtpProperties = new StringDictionary();
                    smtpProperties.Add("to", recipientString);
                    smtpProperties.Add("subject", subject);
                    smtpProperties.Add("from", from);
                    smtpProperties.Add("reply-to", from);
                    smtpProperties.Add("content-type", "text/html; charset=UTF-8");

                    return SPUtility.SendEmail(web, smtpProperties, body);
                }
                else
                {
                    // Without a sender, this overload is used. Its two false flags tell SharePoint
                    // not to add HTML tags and not to HTML-encode the body, which is already HTML.
                    return SPUtility.SendEmail(web, false, false, recipientString, subject, body);
                }
            }

            return false;
        }

        public static string ResolveMailAddresses(params string[] mails)
        {
            var result = string.Empty;

            if (mails != null)
            {
                var seperator = mails.Length > 1 ? "; " : string.Empty;

                foreach (var mail in mails)
                    result += mail + seperator;
            }

            return result;
        }

        public static string[] VerfiyRecipients(string mailString, bool ingnoreInvalid)
        {
            if (!string.IsNullOrEmpty(mailString))
            {
                var recipients = new List<string>();
                var mails = mailString.Replace(" ", string.Empty).Split(";".ToCharArray(),
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (var mailAddress in mails)
                {
                    MailAddress parsedAddress = null;
                    try
                    {
                        parsedAddress = new MailAddress(mailAddress);
                        // Only the address part parsed by MailAddress is kept, without any display
                        // name.
                        recipients.Add(parsedAddress.Address);
                    }
                    catch
                    {
                        LoggingService.Instance.LogMedium("E-Mail verification failed for " + mailAddress);

                        if (ingnoreInvalid) continue;
                        else return new string[0];
                    }
                }

                return recipients.ToArray();
            }

            return new string[0];
        }

        #region Mail Generation

        /// <summary>
        /// Looks up the key once per language and joins the results with " / ". Two languages give
        /// "Subject A / Subject B", and one language gives its string alone.
        /// </summary>
        private static string GenerateMailSubject(string resourceKey, int[] languages)
        {
            var languageParts = new List<string>();

            foreach (var language in languages)
                languageParts.Add(LocalizationService.Instance.GetLocalizedString(resourceKey, language));

            return string.Join(" / ", languageParts);
        }

        /// <summary>
        /// Generates the share was created mail.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="entity">The share.</param>
        /// <param name="message">The message.</param>
        /// <param name="lcid">The lcid.</param>
        /// <returns></returns>
        private static string GenerateLocalizedShareWasCreatedMail(SPWeb web, ShareEntity entity, string message, int lcid)
        {
            // Fills the share-created template with a header carrying the share title, the
            // sender's message, the owner, the upload permission, the expiry, the download and
            // storage limits, the folder's current files, the share link and a sent timestamp. A
            // Replace call on a placeholder that the template lacks changes nothing.
            var result = ResourceService.GetMailTemplateShareWasCreated();

            string fileTable = string.Empty;

            // The file list shows the share folder's contents at send time, not a list passed in
            // by the caller.
            var folder = FolderService.GetFolder(web, entity.GetFolderId());

            if (folder != null && folder.Exists && folder.Files.Count > 0)
            {
                var fileHeader = LocalizationService.Instance.GetLocalizedString("Mails_Header_File", lcid);
                var fileList = string.Empty;

                foreach (var file in folder.GetFiles())
                    fileList += "<div style='width:100%;'>" + SPHttpUtility.HtmlEncode(file.Name.Replace(".aspx", string.Empty)) + "</div>";

                if (!string.IsNullOrEmpty(fileList))
                {
                    // If the folder is null, does not exist or has no files, fileTable stays empty
                    // and {FileListRow} is removed from the template.
                    fileTable =
                         "<tr><td class='lsfp-filelist'>" +
                         "<div class='lsfp-header'>" + fileHeader + "</div>" +
                         "<div class='lsfp-value'>" + fileList + "</div>" +
                         "</td></tr>";
                }
            }

            var mailHeader = LocalizationService.Instance.GetLocalizedString("Mails_Header_ShareCreated", lcid);
            // Escaped angle brackets in the resource string are turned back into markup before
            // formatting. The share title fills {0} only after HTML encoding, so it is inserted as
            // text.
            mailHeader = mailHeader.Replace("&lt;", "<").Replace("&gt;", ">");
            mailHeader = string.Format(mailHeader, SPHttpUtility.HtmlEncode(entity.Title));
            result = result.Replace("{MailHeader}", mailHeader);

            // Message block
            result = result.Replace("{MessageHeader}", LocalizationService.Instance.GetLocalizedString("Mails_Header_Message", lcid));
            // An empty message is replaced by the localized no-message text, which is inserted
            // unencoded; a real message is HTML encoded.
            message = string.IsNullOrEmpty(message) ? LocalizationService.Instance.GetLocalizedString("Mails_Message_NoMessage", lcid) : SPHttpUtility.HtmlEncode(message);
            result = result.Replace("{Message}", message);

            // Giver
            var giver = string.Empty;
            var owner = entity.GetOwner(web);
            // The giver stays empty when the owner is null. An owner without an e-mail shows just
            // the name; otherwise the result is "Name (mail)".
            if (owner != null) giver = SPHttpUtility.HtmlEncode(owner.Name) + (string.IsNullOrWhiteSpace(owner.Email) ? string.Empty : " (" + SPHttpUtility.HtmlEncode(owner.Email) + ")");
            result = result.Replace("{SharedByHeader}", LocalizationService.Instance.GetLocalizedString("Mails_Header_SharedBy", lcid));
            result = result.Replace("{SharedBy}", giver);

            // The yes and no texts come from LocalizationCoreService, not from this project's
            // LocalizationService.
            var allowUploads = entity.AllowUploads ? LocalizationCoreService.Instance.GetLocalizedString("fld_yes", lcid) : LocalizationCoreService.Instance.GetLocalizedString("fld_no", lcid);
            result = result.Replace("{AllowUploadsHeader}", LocalizationService.Instance.GetLocalizedString("Mails_Header_AllowUploads", lcid));
            result = result.Replace("{AllowUploads}", allowUploads);

            // A time limit in the year 1900 or earlier, such as DateTime.MinValue, counts as no
            // expiry. The date uses the current culture's short date pattern, while the sent
            // timestamp below uses the lcid culture.
            string expires = entity.TimeLimit.HasValue && entity.TimeLimit.Value.Year > 1900 ?
                entity.TimeLimit.Value.ToShortDateString() :
                LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_NoExpiryDate", lcid);

            result = result.Replace("{ExpiryDateHeader}", LocalizationService.Instance.GetLocalizedString("Fields_TimeLimit_Title", lcid));
            result = result.Replace("{ExpiryDate}", expires);

            result = result.Replace("{LimitDownloadsHeader}", LocalizationService.Instance.GetLocalizedString("Mails_Header_DownloadLimit", lcid));
            result = result.Replace("{LimitDownloads}", entity.GetLimitDisplayString());

            result = result.Replace("{LimitStorageHeader}", LocalizationService.Instance.GetLocalizedString("Mails_Header_UploadLimit", lcid));
            result = result.Replace("{LimitStorage}", entity.GetStorageLimitDisplayString());

            result = result.Replace("{FileListRow}", fileTable);

            result = result.Replace("{LinkTitle}", LocalizationService.Instance.GetLocalizedString("Mails_Header_Link", lcid));
            result = result.Replace("{LinkUrl}", entity.ShareLink.Url);

            var footer = LocalizationService.Instance.GetLocalizedString("Mails_Header_Sent", lcid);
            // Passing the lcid culture's DateTimeFormatInfo formats the current local time with
            // that culture's general date and time pattern. The result fills the footer string's
            // {0}.
            var sent = string.Format(footer, DateTime.Now.ToString(new CultureInfo(lcid).DateTimeFormat));
            result = result.Replace("{MailSent}", sent);

            return result;
        }

        /// <summary>
        /// Generates the file action mail.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="fileNames">The file names.</param>
        /// <param name="lcid">The lcid.</param>
        /// <param name="wasUploaded">if set to <c>true</c> [was uploaded].</param>
        /// <returns></returns>
        private static string GenerateLocalizedFileActionMail(SPWeb web, ShareEntity entity, string[] fileNames, int lcid, bool wasUploaded)
        {
            // Fills the upload or download template with the share title, the given file names,
            // the share link and a sent timestamp.
            var result = ResourceService.GetMailTemplateFileUpOrDownloaded();

            string fileTable = string.Empty;

            var folder = FolderService.GetFolder(web, entity.GetFolderId());

            // The file names come from the caller, but the row is built only when the share folder
            // exists and holds at least one file. In that case fileNames must not be null, since
            // the loop enumerates it.
            if (folder != null && folder.Exists && folder.Files.Count > 0)
            {
                var fileHeader = LocalizationService.Instance.GetLocalizedString("Mails_Header_File", lcid);
                var fileList = string.Empty;

                foreach (var file in fileNames)
                    fileList += "<div style='width:100%;'>" + SPHttpUtility.HtmlEncode(file) + "</div>";

                if (!string.IsNullOrEmpty(fileList))
                {
                    fileTable =
                         "<tr><td class='lsfp-filelist'>" +
                         "<div class='lsfp-header'>" + fileHeader + "</div>" +
                         "<div class='lsfp-value'>" + fileList + "</div>" +
                         "</td></tr>";
                }
            }

            // wasUploaded selects only the header text; the template is the same for both
            // directions.
            var mailHeaderKey = wasUploaded ? "Mails_Header_FilesUploaded" : "Mails_Header_FilesDownloaded";

            // mail header
            var mailHeader = LocalizationService.Instance.GetLocalizedString(mailHeaderKey, lcid);
            mailHeader = mailHeader.Replace("&lt;", "<").Replace("&gt;", ">");
            mailHeader = string.Format(mailHeader, SPHttpUtility.HtmlEncode(entity.Title));
            result = result.Replace("{MailHeader}", mailHeader);

            result = result.Replace("{FileListRow}", fileTable);

            // Link block
            result = result.Replace("{LinkTitle}", LocalizationService.Instance.GetLocalizedString("Mails_Header_Link", lcid));
            result = result.Replace("{LinkUrl}", entity.ShareLink.Url);

            // Footer block
            var footer = LocalizationService.Instance.GetLocalizedString("Mails_Header_Sent", lcid);
            var sent = string.Format(footer, DateTime.Now.ToString(new CultureInfo(lcid).DateTimeFormat));
            result = result.Replace("{MailSent}", sent);

            return result;
        }

        /// <summary>
        /// Generates the limit reached mail.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="lcid">The lcid.</param>
        /// <returns></returns>
        private static string GenerateLocalizedLimitReachedMail(SPWeb web, ShareEntity entity, string reason, int lcid)
        {
            // Reports the share's remaining download and storage allowance, its expiry date, its
            // overall status and, after expiry, its deletion date.
            var result = ResourceService.GetMailTemplateLimitReached();

            // mail header
            var mailHeader = LocalizationService.Instance.GetLocalizedString("Mails_Header_ShareLimitReached", lcid);
            mailHeader = string.Format(mailHeader, SPHttpUtility.HtmlEncode(entity.Title));
            result = result.Replace("{MailHeader}", mailHeader);

            // download limit
            var downloadLimitRow = string.Empty;
            // Shows the limit-reached text only when nothing remains and a real limit is set; an
            // unlimited share always shows the display string. Example: a limit of 10 with 0
            // remaining gives the status text, while 10 with 3 remaining gives the remaining
            // display.
            var downloadRemaining = entity.GetLimitRemaining() <= 0
                && entity.Limit != Constants.Unlimited ?
                    LocalizationService.Instance.GetLocalizedString("Mails_Status_LimitReached", lcid) :
                    entity.GetLimitRemainingDisplayString();

            downloadLimitRow = GenerateValueRow(
                LocalizationService.Instance.GetLocalizedString("Mails_Header_DownloadLimit", lcid),
                downloadRemaining);

            result = result.Replace("{DownloadLimitRow}", downloadLimitRow);

            // upload limits
            var uploadLimitRow = string.Empty;
            // Shares that do not allow uploads get no storage row, and the placeholder is still
            // replaced with an empty string below.
            if (entity.AllowUploads)
            {
                var uploadRemaining = entity.GetStorageLimitRemaining() <= 0
                    && entity.StorageLimit != Constants.Unlimited ?
                        LocalizationService.Instance.GetLocalizedString("Mails_Status_LimitReached", lcid) :
                        entity.GetStorageLimitRemainingDisplayString();

                uploadLimitRow = GenerateValueRow(
                       LocalizationService.Instance.GetLocalizedString("Mails_Header_UploadLimit", lcid),
                        uploadRemaining);
            }

            result = result.Replace("{UploadLimitRow}", uploadLimitRow);

            // expire date
            var cultureInfo = CultureInfo.GetCultureInfo(lcid);
            var timelimitRow = string.Empty;
            // The expiry row appears only when a time limit is set. An expired share shows the
            // limit-reached text; otherwise the date is shown with the lcid culture's short date
            // pattern.
            if (entity.TimeLimit.HasValue)
            {
                var timelimitDate = entity.IsExpired() ?
                    LocalizationService.Instance.GetLocalizedString("Mails_Status_LimitReached", lcid) :
                    entity.TimeLimit.Value.Date.ToString("d", cultureInfo);

                timelimitRow = GenerateValueRow(
                       LocalizationService.Instance.GetLocalizedString("Fields_TimeLimit_Title", lcid),
                        timelimitDate);
            }

            result = result.Replace("{TimeLimitRow}", timelimitRow);

            // status
            var shareStatus = LocalizationService.Instance.GetLocalizedString("Mails_Status_ShareActive", lcid);

            // IsValid alone decides the status, separately from the limit rows above.
            if (!entity.IsValid())
                shareStatus = LocalizationService.Instance.GetLocalizedString("Mails_Status_ShareDisabled", lcid);

            result = result.Replace("{ShareStatus}", shareStatus);

            // calculate last day share is available
            var daysLeftRow = string.Empty;
            var configuration = ConfigurationService.LoadConfiguration(web);
            // A null DeleteAfterExpired becomes -1, which skips the deletion row. A value of zero
            // or more enables the row for expired shares.
            var deleteDays = configuration.DeleteAfterExpired ?? -1;

            if (deleteDays >= 0 && entity.IsExpired())
            {
                var sharingStatus = FolderService.CheckShareStatus(web, entity, false);
                var deletionDate = FolderService.CalculateDeletionDate(sharingStatus, configuration, entity);
                var header = LocalizationService.Instance.GetLocalizedString("Mails_Header_DaysUntilDeletion", lcid);
                // When no deletion date can be calculated, the row is still added with an empty
                // value.
                var value = deletionDate.HasValue ? deletionDate.Value.Date.ToString("d", cultureInfo) : string.Empty;

                daysLeftRow = GenerateValueRow(header, value);
            }

            result = result.Replace("{DeletionRow}", daysLeftRow);

            // sent timestamp
            var footer = LocalizationService.Instance.GetLocalizedString("Mails_Header_Sent", lcid);
            var sent = string.Format(footer, DateTime.Now.ToString(new CultureInfo(lcid).DateTimeFormat));
            result = result.Replace("{MailSent}", sent);

            return result;
        }

        /// <summary>
        /// Generates the value row.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string GenerateValueRow(string header, string value)
        {
            // Header and value are inserted as given, without encoding, so callers pass text that
            // is already localized or formatted.
            var result =
                @"
                <tr>
                    <td>
                        <div class='lsfp-header'>{Header}</div>
                        <div class='lsfp-value'>{Value}</div>
                    </td>
                </tr>";

            return result.Replace("{Header}", header)
                .Replace("{Value}", value);
        }

        #endregion
    }
}
