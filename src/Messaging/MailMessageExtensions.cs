/*
 * Converts a MimeKit message into the WildDuck message summary shape. It maps the sender,
 * recipients, date and attachment flag, and a preview of the body trimmed to 500 characters, and
 * it labels the mailbox as Quarantined. Address lists are converted by a helper that copies each
 * address and display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MimeKit;
using TorroZo;
using TorroZo.Restme.Utils;
using TorroZo.Restme.WildDuck.Apis;
using TorroZo.Restme.WildDuck.Models.Message;

namespace TorroZo.Core.Messaging
{
   public static class MailMessageExtensions
   {
      public static WdMessageBaseInfo ToWdMessageBaseInfo(this MimeMessage mimeMessage)
      {
         WdMessageBaseInfo response = null;
         if (mimeMessage != null)
         {
            response = new WdMessageBaseInfo
            {
               Subject = mimeMessage.Subject,
               From = mimeMessage.From.Mailboxes.ToWdMessageAddresses()?.FirstOrDefault(),
               Cc = mimeMessage.Cc.Mailboxes.ToWdMessageAddresses(),
               Attachments = (mimeMessage.Attachments?.Count() ?? 0) > 0,
               Date = mimeMessage.Date.UtcDateTime,
               To = mimeMessage.To.Mailboxes.ToWdMessageAddresses(),
               Mailbox = "Quarantined",
               Intro = mimeMessage.HtmlBody.IsNotNullOrEmpty()
                          ? Regex.Replace(mimeMessage.HtmlBody, "<.*?>", string.Empty)
                                       .SubString(500, "...")
                          : mimeMessage.TextBody.SubString(500, "...")
            };
         }

         return response;
      }

      public static List<WdMessageAddress> ToWdMessageAddresses(this IEnumerable<MailboxAddress> addressList)
      {
         var result = new List<WdMessageAddress>();
         // The sequence is enumerated once into a list; addressList itself must not be null, since
         // ToList throws on null input.
         var addresses = addressList.ToList();
         if (addresses.Count > 0)
         {
            result.AddRange(addresses.Select(addr => new WdMessageAddress
            {
               Address = addr.Address,
               Name = addr.Name
            }));
         }

         return result;
      }
   }
}
