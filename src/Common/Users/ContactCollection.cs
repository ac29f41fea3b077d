namespace TorroZo.Common.Users;

public class ContactCollection : BaseEntityCollection<Contact>;
