// The README's example: builds IxnebexAddInClient against the add-in REST API at the URL given
// (the stand-in in stubs/ when run here) and prints what a few of its calls return.
using System;
using System.Linq;
using Model.Logic;
using REST;

// Exits with code 2 when no URL argument is given, so every later line can read args[0].
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: RestClientExample <add-in REST URL, e.g. http://127.0.0.1:5080>");
    return 2;
}

var baseUrl = args[0].TrimEnd('/');
var client = new IxnebexAddInClient(
    new RestClient(new RestClientProperties(baseUrl, null, null)),
    new RestClient(new RestClientProperties(baseUrl + "/addressbook", null, null)));

// The "O" format prints the returned time in round-trip ISO 8601 form.
Console.WriteLine($"Connection check: server time {await client.CheckConnection():O}");

var mailBoxes = (await client.GetMailBoxes()).MailBoxes;
Console.WriteLine("Mailboxes:");
foreach (var box in mailBoxes)
{
    Console.WriteLine($"  {box.MailAddress} ({box.Name}){(box.OwnMailBox ? " own" : "")}{(box.Hidden ? " hidden" : "")}, e-Boks material types: {string.Join(", ", box.EboksMaterialTypes.Select(m => m.Name))}");
}

var sender = MinimalGuiSenderSelector.SelectSender(mailBoxes, false, false, false, false, "post@firma.dk", "anne@firma.dk", null);
// When no sender could be chosen, SelectedSender is null and the line prints DisplayError instead.
Console.WriteLine($"Sender for a mail from post@firma.dk: {sender.SelectedSender?.MailAddress ?? sender.DisplayError}");

foreach (var address in new[] { "bente@kunde.dk", "carl@tls-only.dk", "0101901234@brev.digital-post.dk" })
{
    // A null sender address is passed on when SelectSender chose none.
    var info = await client.GetMailInfo(address, sender.SelectedSender?.MailAddress);
    Console.WriteLine($"Mail info for {address}: internal {info.IsInternalDomain}, e-Boks {info.IsEboks}, types{info.SupportedTypes()}, TLS or lower {info.TlsOrLower()}, pre-approved {info.IsMailGuardWhitelisted}{(info.EboksInfo == null ? "" : $", e-Boks name {info.EboksInfo.Name}")}");
}

Console.WriteLine("Address book search for \"ben\":");
foreach (var recipient in await client.DoAddressbookSearch("ben"))
{
    Console.WriteLine($"  {recipient.Name} <{recipient.MailAddress}>");
}

return 0;
