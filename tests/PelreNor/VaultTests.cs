/*
 * Drives the Vault command line against a temporary save and checks the text each command writes.
 * It shows that commands act on the save's current state, not on an earlier reading of it. Run
 * clears the shared StringWriter before each command, so what it returns is that command's output
 * alone.
 */
using System.Net;
using System.Net.Sockets;
using PelreNor;
using PelreNor.Entities;
using PelreNor.Sync;

namespace Tests;

public class VaultTests
{
    [Fact]
    public async Task CommandsActOnTheSaveAsItIsNow()
    {
        using var save = new TempSave();
        using var db = save.Open();
        // Discovery and sync are real but bound to this save, and the sync listener takes port 0.
        using var discovery = new PeerDiscovery(db.NodeId, SyncService.DefaultPort, save.SaveFolder);
        using var sync = new SyncService(db.NodeId, new TcpListener(IPAddress.Loopback, 0), save.Open, discovery);
        var output = new StringWriter();
        var vault = new Vault(db, discovery, sync, output);
        async Task<string> Run(string line)
        {
            output.GetStringBuilder().Clear();
            await vault.RunAsync(line);
            return output.ToString();
        }

        Assert.Equal("Boudicca\nJebb\n", (await Run("sheet")).ReplaceLineEndings("\n"));
        Assert.Contains("Greataxe +1", await Run("sheet boudicca"));

        Assert.StartsWith("Raging is on.", await Run("act Boudicca RAGING"));
        var axe = await Run("act Boudicca \"Greataxe +1\"");
        // Rather than a fixed result, the test requires the Rage tag to appear exactly when the
        // output has no Whiff.
        Assert.Equal(!axe.Contains("Whiff"), axe.Contains("[Rage]"));
        // Both commands are logged in order, the rage toggle under the name Raging.
        Assert.Equal(["Raging", "Greataxe +1"], db.ActionLogs.OrderBy(l => l.TimestampUtc).Select(l => l.Weapon));

        // A change made elsewhere (a sync, say) is what the next command sees.
        using (var other = save.Open())
        {
            // The potions are zeroed through a separate context that the vault's own context has
            // not used.
            other.Counters.Single(c => c.Label == "Potions" && other.Characters.Any(ch => ch.Id == c.CharacterId && ch.Name == "Boudicca")).Count = 0;
            other.SaveChanges();
        }
        Assert.Contains("No **Potions** left", await Run("act Boudicca \"Use Potion\""));

        Assert.Equal("Boudicca has no entry named Nothing.\n", (await Run("act Boudicca Nothing")).ReplaceLineEndings("\n"));
        Assert.StartsWith("usage:", await Run("act Boudicca"));
        Assert.StartsWith("usage:", await Run("fly away"));

        // Switching campaign is stored as a preference in the save folder, after which the earlier
        // campaign's characters are no longer found.
        Assert.StartsWith("Playing Wednesday.", await Run("campaign wednesday"));
        Assert.Equal(Campaign.WednesdayId, CampaignPreference.Read(save.SaveFolder));
        Assert.Equal("There is no character named Boudicca.\n", (await Run("sheet Boudicca")).ReplaceLineEndings("\n"));

        await Run("peer add 127.0.0.1:1");
        Assert.Equal("127.0.0.1:1\n", (await Run("peers")).ReplaceLineEndings("\n"));
        // Nothing is expected to listen on loopback port 1, so sync reports it unreachable.
        Assert.Contains("could not reach 127.0.0.1:1", await Run("sync"));
        await Run("peer remove 127.0.0.1:1");
        Assert.Empty(await Run("peers"));

        // A bare IPv6 address keeps its last group: it is the address, not a port.
        await Run("peer add ::1");
        // With no port given, 47600 is appended to the address.
        Assert.Equal("::1:47600\n", (await Run("peers")).ReplaceLineEndings("\n"));
        await Run("peer remove ::1");
        Assert.Empty(await Run("peers"));
    }
}
