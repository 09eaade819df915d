/*
 * Demonstrates both libraries from the command line. Three or more arguments starting with a .zip
 * path check for one entry and extract the archive, then stop. Any other arguments are each
 * cleaned as an amount, printed in SQL and money form, and then totalled.
 */
using System.Globalization;
using ArchiveDoom;
using BasicConversions;

// The callers of both libraries run with a comma decimal mark.
CultureInfo.CurrentCulture = new CultureInfo("pl-PL");

if (args.Length >= 3 && args[0].EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
{
    // archive.zip name.txt out-folder [password]
    string password = args.Length > 3 ? args[3] : null;
    Console.WriteLine($"IsFileInZipFolder({args[1]}): {ArchiveManager.IsFileInZipFolder(args[1], args[0], password)}");
    Console.WriteLine($"UnZipFolder({args[2]}): {ArchiveManager.UnZipFolder(args[2], args[0], password)}");
    return;
}

var cleaned = new List<string>();
foreach (string typed in args)
{
    string text = MoneyConversions.PrepareText(typed, ClsCulture.IDecimalPlaces, true);
    cleaned.Add(text);
    Console.WriteLine($"\"{typed}\": cleaned \"{text}\", SQL \"{MoneyConversions.ChangeDecimalToSQL(text)}\", money {MoneyConversions.AddSeparatorMoney(text)}");
}
// The tests show empty text and a lone minus counting as zero in this total.
Console.WriteLine($"sum: {MoneyConversions.AddSeparatorMoney(cleaned.ToArray())}");
