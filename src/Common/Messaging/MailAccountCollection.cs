/*
 * Typed collection of mail accounts over the shared entity collection base.
 */
namespace TorroZo.Common.Messaging;

public class MailAccountCollection : BaseEntityCollection<MailAccount>;
