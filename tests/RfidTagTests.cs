/*
 * Tests that tag banks are handed out as copies with fixed sizes, and that the installer check
 * sums Mem and the NIP into the little-endian value kept at EPC bytes 10 and 11.
 */
using System;
using System.Linq;
using RFID_Aplikacja_Administratora_Osiedle_Like.Models;
using Xunit;

// tag memory and the installer sum check
public class RfidTagTests
{
    [Fact]
    public void Banks_are_copies_and_update_resize_and_zero_keep_their_bounds()
    {
        Rfid_tag tag = new Rfid_tag();
        tag.Epc[0] = 9;
        // The getter returns a copy, so writing into it leaves the bank unchanged.
        Assert.Equal(0, tag.Epc[0]);

        tag.UpdateEpc(Enumerable.Repeat((byte)7, 60).ToArray(), 60);
        // Only 52 of the 60 bytes are kept, because the EPC bank stays 52 bytes long.
        Assert.Equal(Enumerable.Repeat((byte)7, 52), tag.Epc);

        tag.UpdateUser(Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), 24);
        tag.ResizeUser(30);
        // Resizing to 30 keeps the 24 written bytes and pads the rest with zeros.
        Assert.Equal(Enumerable.Range(1, 24).Select(i => (byte)i).Concat(new byte[6]), tag.User);

        tag.UpdateTid(new byte[] { 1, 2, 3 }, 3);
        tag.ZeroTid();
        // Zeroing leaves the TID at 16 bytes even after a 3-byte update.
        Assert.Equal(new byte[16], tag.Tid);
    }

    [Fact]
    public void Installer_sum_leaves_out_Mem_25_and_26_and_counts_the_NIP()
    {
        Rfid_tag tag = new Rfid_tag();
        byte[] mem = Enumerable.Range(0, 92).Select(i => (byte)(i * 3)).ToArray();
        tag.Mem = mem;
        byte[] nip = { 0x11, 0x22, 0x33, 0x44, 0x55 };
        // Every Mem byte counts except indices 25 and 26, and raising one NIP byte by 1 is enough
        // to break the match.
        int sum = mem.Where((b, i) => i != 25 && i != 26).Sum(b => b) + nip.Sum(b => b);
        byte[] epc = tag.Epc;
        epc[3] = 0xAB; epc[4] = 0xCD; epc[5] = 0xEF;
        epc[10] = (byte)sum; epc[11] = (byte)(sum >> 8);
        tag.Epc = epc;

        Assert.True(Rfid_tag.Rfid_tag_is_created_by_instalator(tag, nip));
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_instalator(tag, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x56 }));
        Assert.Equal(mem, tag.Mem);
        Assert.Equal(Convert.ToHexString(new[] { (byte)sum, (byte)(sum >> 8) }), Rfid_tag.Rfid_tag_get_crc_from_tag(tag));
        Assert.Equal("ABCDEF", Rfid_tag.Rfid_tag_get_serial(tag));
    }
}
