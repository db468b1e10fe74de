/*
 * Builds HTML Mail objects for password resets and invitations by reading template files from disk
 * on each call and filling {{...}} placeholders with string replacement. Each body template is
 * first wrapped in main-template.html at {{content}}, and the placeholders are then replaced
 * across the whole combined text, so placeholders in the outer template are filled as well.
 * Caller-supplied values are HTML-encoded before insertion; the fixed headers and the inner
 * invitation markup are inserted as raw HTML.
 */
using System.Net;
using Obdenix.HUB.Common.Models;

namespace Obdenix.HUB.Web.Common.Email;

public static class EmailHelper
{
    /// <summary>
    /// Resolved once from the application base directory, so the Email/EmailTemplates folder must
    /// ship next to the binaries; a missing file makes File.ReadAllText throw when an email is
    /// built.
    /// </summary>
    private static string _templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Email/EmailTemplates");

    /// <summary>
    /// Inserts the given body at {{content}} in the shared outer template, which is read fresh each
    /// time.
    /// </summary>
    private static string GeCombinedTemplate(string content)
        => File.ReadAllText(Path.Combine(_templatePath, "main-template.html")).Replace("{{content}}", content);

    private static string GetHubPasswordResetRequestTemplate()
        => GeCombinedTemplate(File.ReadAllText(Path.Combine(_templatePath, "hub-reset-request.html")));

    private static string GetHubPasswordResetTemplate()
        => GeCombinedTemplate(File.ReadAllText(Path.Combine(_templatePath, "hub-reset-pw.html")));

    /// <summary>
    /// {{header}} is replaced after combining, so it is filled in both the outer and the access
    /// template, and callers of this template never set it.
    /// </summary>
    private static string GetHubAccessTemplate()
        => GeCombinedTemplate(File.ReadAllText(Path.Combine(_templatePath, "hub-access.html"))).Replace("{{header}}","Your access to Obdenix Hub");

    /// <summary>
    /// Replacement order is irrelevant here because the inserted values are encoded and the fixed
    /// header holds no braces; a null argument encodes to null, and string.Replace then removes
    /// that placeholder.
    /// </summary>
    public static Mail GetPasswordResetEmail(string resetPasswordPostBackUrl, string password, string receiverEmail, string userGroupName, string organizationName)
    {
        var mailBody = GetHubPasswordResetTemplate();
        mailBody = mailBody.Replace("{{resetPasswordPostBackUrl}}", WebUtility.HtmlEncode(resetPasswordPostBackUrl));
        mailBody = mailBody.Replace("{{password}}", WebUtility.HtmlEncode(password));
        mailBody = mailBody.Replace("{{userGroupName}}", WebUtility.HtmlEncode(userGroupName));
        mailBody = mailBody.Replace("{{organizationName}}", WebUtility.HtmlEncode(organizationName));
        mailBody = mailBody.Replace("{{header}}", "Obdenix Hub password reset");

        return new Mail()
        {
            IsBodyHtml = true,
            Body = mailBody,
            Topic = "Obdenix Hub - Password Reset",
            Receiver = receiverEmail
        };
    }

    /// <summary>
    /// The reset request uses the same subject as the reset itself; only the body and header
    /// differ.
    /// </summary>
    public static Mail GetPasswordResetRequestEmail(string resetUserEmail, string baseUrl, string receiverEmail)
    {
        var mailBody = GetHubPasswordResetRequestTemplate();
        mailBody = mailBody.Replace("{{email}}", WebUtility.HtmlEncode(resetUserEmail));
        mailBody = mailBody.Replace("{{baseUrl}}", WebUtility.HtmlEncode(baseUrl));
        mailBody = mailBody.Replace("{{header}}", "Obdenix Hub password reset request");

        return new Mail()
        {
            IsBodyHtml = true,
            Body = mailBody,
            Topic = "Obdenix Hub - Password Reset",
            Receiver = receiverEmail
        };
    }

    /// <summary>
    /// The organization admin variant; innerBody is built as HTML and inserted unencoded, while
    /// companyName and password are encoded inside it, so a name such as A&amp;B shows as
    /// A&amp;amp;B in the source.
    /// </summary>
    public static Mail GetFirstTimeAdminUserInviteEmail(string invitePostBackUrl, string receiverEmail, string password, string companyName)
    {
        var mailBody = GetHubAccessTemplate();
        var innerBody = $@"<span>Thank you for using Obdenix Hub. For your company <strong>{WebUtility.HtmlEncode(companyName)}</strong>, an organization has been created of which you are the admin. 
                The initial password is: {WebUtility.HtmlEncode(password)}. You can change it after login.</span>";
        mailBody = mailBody.Replace("{{innerBody}}", innerBody);
        mailBody = mailBody.Replace("{{invitePostBackUrl}}", WebUtility.HtmlEncode(invitePostBackUrl));

        return new Mail()
        {
            IsBodyHtml = true,
            Body = mailBody,
            Topic = "Your access to Obdenix Hub!",
            Receiver = receiverEmail
        };
    }

    /// <summary>
    /// Same as the admin invite except for the wording of innerBody.
    /// </summary>
    public static Mail GetFirstTimeBasicUserInviteEmail(string invitePostBackUrl, string receiverEmail, string password, string companyName)
    {
        var mailBody = GetHubAccessTemplate();
        var innerBody = $@" <span>Thank you for using Obdenix Hub. You have been invited to the company <strong>{WebUtility.HtmlEncode(companyName)}</strong>. 
               The initial password is: {WebUtility.HtmlEncode(password)}. You can change it after login.</span>";
        mailBody = mailBody.Replace("{{innerBody}}", innerBody);
        mailBody = mailBody.Replace("{{invitePostBackUrl}}", WebUtility.HtmlEncode(invitePostBackUrl));

        return new Mail()
        {
            IsBodyHtml = true,
            Body = mailBody,
            Topic = "Your access to Obdenix Hub!",
            Receiver = receiverEmail
        };
    }

    /// <summary>
    /// Sends no password, because the receiver already has an account.
    /// </summary>
    public static Mail GetExistingUserInvitationEmail(string invitePostBackUrl, string receiverEmail, string companyName)
    {
        var mailBody = GetHubAccessTemplate();
        var innerBody = $@"<span>Thank you for using Obdenix Hub. You have been invited to the company <strong>{WebUtility.HtmlEncode(companyName)}</strong>.";
        mailBody = mailBody.Replace("{{innerBody}}", innerBody);
        mailBody = mailBody.Replace("{{invitePostBackUrl}}", WebUtility.HtmlEncode(invitePostBackUrl));

        return new Mail()
        {
            IsBodyHtml = true,
            Body = mailBody,
            Topic = "Your access to Obdenix Hub!",
            Receiver = receiverEmail
        };
    }
}
