// Stand-in for the add-in's REST API, which can't be had here: a small working replacement that
// serves every path IxnebexAddInClient calls (the address book under /addressbook), computing each
// answer from the request and the data in data.json. It binds only to the address given with --urls.
using System.Text.Json;

if (!args.Any(a => a.StartsWith("--urls")))
{
    Console.Error.WriteLine("usage: AddInRestStub --urls http://127.0.0.1:5080");
    return 2;
}

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);
var mailDetails = new List<MailDetails>();

app.MapGet("/alivecheck", () => DateTime.Now);
app.MapGet("/mailboxinfo", () => new { mailBoxes = data.MailBoxes });
app.MapGet("/mailaddress/{address}", (string address) => data.MailInfo(address, null));
app.MapGet("/mailaddress/{address}/mailbox/{sender}", (string address, string sender) => data.MailInfo(address, sender));
app.MapPost("/mailaddress/_cprCvrlistvalidation/{sender}", (string sender, List<string> entries) =>
    data.MailBox(sender) == null
        ? Results.NotFound("unknown mailbox " + sender)
        : Results.Ok(new { invalidAdresses = entries.Where(e => !data.IsKnownId(StubData.Normalise(e))).ToList() }));
app.MapPost("/maildetails", (MailDetails details) =>
{
    if (data.MailBox(details.Sender) == null)
    {
        return Results.NotFound("unknown mailbox " + details.Sender);
    }

    int number;
    lock (mailDetails)
    {
        mailDetails.Add(details);
        number = mailDetails.Count;
    }
    var recipients = details.Recipients ?? new List<string>();
    var internalCount = recipients.Count(r => data.IsInternal(StubData.Domain(r)));
    return Results.Text($"Mail {number} gemt: \"{details.Subject}\" fra {details.Sender} til {recipients.Count} modtagere, heraf {internalCount} interne");
});
app.MapGet("/addressbook/addresses/{key}", (string key) =>
    data.AddressBook.Where(r => StubData.Contains(r.Name, key) || StubData.Contains(r.MailAddress, key)));

foreach (var service in new[] { "ngdp", "mitdk" })
{
    app.MapGet($"/{service}/cprorcvrcheck/{{id}}", (string id) => data.Contact(id));
    app.MapGet($"/{service}/org/{{orgCvr}}/cprorcvrcheck/{{id}}", (string orgCvr, string id) => data.Contact(id));
    app.MapGet($"/{service}/cvrlookup/{{cvr}}", (string cvr) => data.Organisation(cvr));
    app.MapGet($"/{service}/org/{{orgCvr}}/cvrlookup/{{cvr}}", (string orgCvr, string cvr) => data.Organisation(cvr));
    app.MapPost($"/{service}/org/{{orgCvr}}/search", (string orgCvr, JsonElement body) => data.Search(body.GetString()));
}

app.Run();
return 0;

class StubData
{
    private const string DigitalPostDomain = "digital-post.dk";
    private const string SignatureMaterial = "underskrift";

    public List<string> InternalDomains { get; set; } = new();
    public List<string> TlsOnlyDomains { get; set; } = new();
    public List<string> PreApprovedAddresses { get; set; } = new();
    public List<MailBox> MailBoxes { get; set; } = new();
    public List<BookEntry> AddressBook { get; set; } = new();
    public List<Person> People { get; set; } = new();
    public List<Organisation> Organisations { get; set; } = new();

    public static string Normalise(string id) => (id ?? "").Replace("-", "").Trim();
    public static string Domain(string address) => (address ?? "")[((address ?? "").LastIndexOf('@') + 1)..].Trim().ToLowerInvariant();
    public static bool Contains(string text, string part) => (text ?? "").Contains(part ?? "", StringComparison.OrdinalIgnoreCase);
    private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    public MailBox MailBox(string address) => MailBoxes.FirstOrDefault(b => Same(b.MailAddress, address));
    public bool IsInternal(string domain) => InternalDomains.Any(d => Same(d, domain));
    private Person Person(string cpr) => People.FirstOrDefault(p => p.Cpr == cpr);
    private Organisation Org(string cvr) => Organisations.FirstOrDefault(o => o.Cvr == cvr);

    /// <summary>
    /// Eight digits name an organisation and ten a person; anything else is malformed.
    /// </summary>
    public bool IsKnownId(string id) => id.All(char.IsDigit) && (id.Length == 10 ? Person(id) != null : id.Length == 8 && Org(id) != null);

    public IResult MailInfo(string address, string sender)
    {
        var mailBox = sender == null ? null : MailBox(sender);
        if (sender != null && mailBox == null)
        {
            return Results.NotFound("unknown mailbox " + sender);
        }
        if (address.LastIndexOf('@') <= 0)
        {
            return Results.BadRequest("not a mail address: " + address);
        }

        var local = address[..address.LastIndexOf('@')].Trim();
        var domain = Domain(address);
        var isEboks = domain == DigitalPostDomain || domain.EndsWith("." + DigitalPostDomain);
        var secureTypes = new List<string>();
        object eboksInfo = null;
        if (isEboks)
        {
            var material = domain == DigitalPostDomain ? null : domain[..^(DigitalPostDomain.Length + 1)];
            var id = Normalise(local);
            var name = id.Length == 10 ? Person(id)?.Name : id.Length == 8 ? Org(id)?.Name : null;
            string reason = null;
            if (name == null)
            {
                reason = $"{local} er ikke tilmeldt Digital Post";
            }
            else if (material != null && material != SignatureMaterial &&
                     mailBox?.EboksMaterialTypes.Any(m => Same(m.Name, material) && (id.Length == 10 ? m.Cpr : m.Cvr)) != true)
            {
                reason = $"Materialetypen {material} kan ikke bruges fra {sender ?? "denne afsender"}";
            }
            else
            {
                secureTypes.Add("e-Boks");
            }
            eboksInfo = new { name, reasonForNotAllowed = reason };
        }
        else if (IsInternal(domain))
        {
            secureTypes.Add("Intern");
        }
        else
        {
            if (!TlsOnlyDomains.Any(d => Same(d, domain)))
            {
                secureTypes.Add("SecureMail");
            }
            secureTypes.Add("TLS");
        }

        return Results.Ok(new
        {
            mailAddress = address,
            isInternalDomain = IsInternal(domain),
            isEboks,
            eboksInfo,
            isMailGuardWhitelisted = PreApprovedAddresses.Any(a => Same(a, address)),
            secureTypes
        });
    }

    public object Contact(string cprOrCvr)
    {
        var id = Normalise(cprOrCvr);
        var person = id.Length == 10 ? Person(id) : null;
        if (person != null)
        {
            return new
            {
                cprNumber = person.Cpr,
                mailboxSubscription = new { publicRegistrationStatus = person.Status },
                nemSmsSubscription = person.MobileNumber == null ? null : new { mobileNumber = person.MobileNumber }
            };
        }

        var org = id.Length == 8 ? Org(id) : null;
        if (org != null)
        {
            return new { cvrNumber = org.Cvr, mailboxSubscription = new { publicRegistrationStatus = "REGISTERED" } };
        }

        return new { infoOnError = $"{cprOrCvr} findes ikke i registeret" };
    }

    public object Organisation(string cvr)
    {
        var org = Org(Normalise(cvr));
        if (org == null)
        {
            return new { infoOnError = $"{cvr} findes ikke i registeret" };
        }
        return new { cvr = org.Cvr, name = org.Name, organisationContactPoints = org.ContactPoints };
    }

    public object Search(string text)
    {
        var found = Organisations
            .Where(o => Contains(o.Name, text) || o.Cvr.StartsWith(Normalise(text)))
            .Select(o => new { name = o.Name, cvrNumber = o.Cvr })
            .ToList();
        return new { totalElements = found.Count, currentElements = found.Count, cvrSearchItems = found };
    }
}

class MailBox
{
    public string MailAddress { get; set; }
    public string Name { get; set; }
    public bool OwnMailBox { get; set; }
    public bool Hidden { get; set; }
    public List<MaterialType> EboksMaterialTypes { get; set; } = new();
}

class MaterialType
{
    public string Name { get; set; }
    public bool Cpr { get; set; }
    public bool Cvr { get; set; }
    public int? Order { get; set; }
}

class BookEntry
{
    public string Name { get; set; }
    public string MailAddress { get; set; }
}

class Person
{
    public string Cpr { get; set; }
    public string Name { get; set; }
    public string Status { get; set; }
    public string MobileNumber { get; set; }
}

class Organisation
{
    public string Cvr { get; set; }
    public string Name { get; set; }
    public List<JsonElement> ContactPoints { get; set; } = new();
}

class MailDetails
{
    public string Sender { get; set; }
    public string Subject { get; set; }
    public List<string> Recipients { get; set; }
}
