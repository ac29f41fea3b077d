// Replacement of the maker's TorroZo.Restme.WildDuck client: DKIM models.
namespace TorroZo.Restme.WildDuck.Models.Dkim.TransferObjects;

public class CreateDkimRequest
{
    public string Domain { get; set; }
    public string PrivateKey { get; set; }
    public string Selector { get; set; }
}

public class DkimDnsTxt
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class DkimInfoResult
{
    public string Id { get; set; }
    public string Domain { get; set; }
    public string Selector { get; set; }
    public string PublicKey { get; set; }
    public DkimDnsTxt DnsTxt { get; set; }
}
