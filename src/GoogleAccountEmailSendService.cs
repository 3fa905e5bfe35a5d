/*
 * Lets one Google account send the outgoing emails that are meant for it. Init attaches
 * OnEmailSend to a shared send event, and Dispose detaches it. When a request's account id
 * matches, the handler starts the send from the .eml file path and stores the running task on the
 * event args.
 */
using System;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountEmailSendService : IGoogleAccountEmailSendService, IDisposable
{
    private readonly GoogleAccount _googleAccount;

    private readonly IEmailSyncEventService _emailSyncEventService;

    private readonly IGoogleEmailSendService _googleEmailSendService;

    public GoogleAccountEmailSendService(GoogleAccount googleAccount, IEmailSyncEventService emailSyncEventService, IGoogleEmailSendService googleEmailSendService)
    {
        _googleAccount = googleAccount;
        _emailSyncEventService = emailSyncEventService;
        _googleEmailSendService = googleEmailSendService;
    }

    /// <summary>
    /// Call this before any send request is raised, or the requests for this account go unhandled.
    /// </summary>
    public void Init()
    {
        _emailSyncEventService.EmailSendEventArgsEvent += OnEmailSend;
    }

    /// <summary>
    /// Detaching stops the shared event service from keeping this instance alive and calling it
    /// after disposal.
    /// </summary>
    public void Dispose()
    {
        _emailSyncEventService.EmailSendEventArgsEvent -= OnEmailSend;
    }

    private void OnEmailSend(EmailSendEventArgs e)
    {
        // Requests for other accounts are left alone, so the HandlingTask that another account's
        // handler set is not replaced.
        if (_googleAccount.Id == e.AccountId)
        {
            // The task is assigned without being awaited, so the code that raised the event awaits
            // the send and sees any exception it throws.
            e.HandlingTask = SendEmailAsync(e.EmlFilePath);
        }
    }

    private async Task SendEmailAsync(string emlFilePath)
    {
        await _googleEmailSendService.SendEmail(_googleAccount.Token.Id, emlFilePath);
    }
}
