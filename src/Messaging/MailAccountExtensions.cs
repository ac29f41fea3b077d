/*
 * Provides an extension that blanks a mail account's login password in place, and does nothing
 * when the account is null.
 */
using TorroZo.Common;
using TorroZo.Common.Messaging;
using TorroZo.Restme.Utils;

namespace TorroZo.Core.Messaging;

public static class MailAccountExtensions
{
   public static void Sanitize(this MailAccount account)
   {
      if (account == null)
      {
         return;
      }

      account.LoginPassword = null;
   }
}
