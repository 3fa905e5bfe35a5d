/*
 * Sends an email stored as an .eml file for one Google account.
 */
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleEmailSendService
    {
        Task SendEmail(System.Guid googleTokenId, string emlFilePath);
    }
}
