/*
 * Builds SMTP settings from stored application settings on each Map call and reports SmtpSettings
 * as its TargetType.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Providers.Email;

namespace EvvaTix.SaaS.Backup.Infrastructure.Notificaiton.Mappers;

public class SmtpSettingsMapper : ISettingsMapper
{
    private readonly DatabaseService _db;

    public Type TargetType => typeof(SmtpSettings);

    public SmtpSettingsMapper(DatabaseService db)
    {
        _db = db;
    }

    public object Map()
    {
        AppSettings settings = _db.GetSettings();

        // Host, port 587 and SSL are fixed; the user email serves as both login and sender, with
        // the master password as login password.
        return new SmtpSettings
        {
            Host = "smtp.office365.com",
            Port = 587,
            Username = settings.UserEmail,
            Password = settings.MasterPassword,
            From = settings.UserEmail,
            EnableSsl = true
        };
    }
}
