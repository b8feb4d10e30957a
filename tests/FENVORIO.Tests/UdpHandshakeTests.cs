/*
 * Tests UdpHandshake's record of commands still awaiting a reply, each listed as command and
 * expected response joined by a semicolon. Resending, acknowledging and deleting change that
 * record.
 */
namespace FENVORIO.Tests;

public class UdpHandshakeTests
{
    [Fact]
    public void RetriesPastMaxTrialsAreListedAsIncorrect()
    {
        var handshake = new UdpHandshake();
        handshake.SendingCommand("GET STTS", "RES STTS", maxTrials: 1);
        // Resending the same pair keeps one entry rather than adding a second.
        handshake.SendingCommand("GET STTS", "RES STTS", maxTrials: 1);
        Assert.Equal(1, handshake.Count);
        Assert.Equal("GET STTS;RES STTS", handshake.ListOfRemainComm());
        Assert.Equal("", handshake.ListOfIncorrectComm());

        // A second retry goes past maxTrials of 1, so the pair moves from the remaining list to
        // the incorrect list.
        handshake.SendingCommand("GET STTS", "RES STTS", maxTrials: 1);
        Assert.Equal("", handshake.ListOfRemainComm());
        Assert.Equal("GET STTS;RES STTS", handshake.ListOfIncorrectComm());
    }

    [Fact]
    public void AcknowledgementAndDeleteRemoveTheirCommandsOnly()
    {
        var handshake = new UdpHandshake();
        handshake.SendingCommand("GET CONF", "RES CONF");
        handshake.SendingCommand("SET TMPH 20", "ACQ TMPH");
        handshake.SendingCommand("RST TOTT", "ACQ TOTT");

        // The acknowledgement is matched against the expected response, not the command.
        handshake.ReceivingAcq("ACQ TMPH");
        Assert.Equal("GET CONF;RES CONF;RST TOTT;ACQ TOTT", handshake.ListOfRemainComm());

        handshake.DeleteComm("GET CONF");
        Assert.Equal("RST TOTT;ACQ TOTT", handshake.ListOfRemainComm());

        // A reply matching no expected response leaves the single remaining entry in place.
        handshake.ReceivingAcq("I AM");
        Assert.Equal(1, handshake.Count);
    }
}
