/*
 * Carries per-message archive metadata and turns the fields to be signed into one byte array. The
 * array holds UTF-8 strings, tick counts and a sent flag, each followed by a zero byte, then every
 * folder path part with its own terminator. The signature is not in that array, so it can be
 * stored next to the data without changing the signed bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class MessageMetadata {
    private string contentHash;
    private string primaryMailAddress;
    private string archiveName;
    private string[] folder;
    private DateTime archiveDate;
    private DateTime messageDate;
    private bool sent;
    private byte[] signature;

    public string ContentHash { get { return contentHash; } set { contentHash = value; } }
    public string PrimaryMailAddress { get { return primaryMailAddress; } set { primaryMailAddress = value; } }
    public string ArchiveName { get { return archiveName; } set { archiveName = value; } }
    public string[] Folder { get { return folder; } set { folder = value; } }
    public DateTime ArchiveDate { get { return archiveDate; } set { archiveDate = value; } }
    public DateTime MessageDate { get { return messageDate; } set { messageDate = value; } }
    public bool Sent { get { return sent; } set { sent = value; } }
    public byte[] Signature { get { return signature; } set { signature = value; } }

    public byte[] GetSignedData() {
        List<Byte> data = new List<Byte>();
        // ContentHash and Folder must be non-null for this to work; the address and archive name
        // fall back to empty text.
        data.AddRange( Encoding.UTF8.GetBytes( ContentHash ) );
        data.Add( 0 );
        data.AddRange( Encoding.UTF8.GetBytes( PrimaryMailAddress ??  string.Empty) );
        data.Add( 0 );
        data.AddRange( Encoding.UTF8.GetBytes( ArchiveName ?? string.Empty ) );
        data.Add( 0 );
        // BitConverter uses the machine's byte order, so the eight tick bytes depend on the
        // platform's endianness.
        data.AddRange( BitConverter.GetBytes( ArchiveDate.Ticks ) );
        data.Add( 0 );
        data.AddRange( BitConverter.GetBytes( MessageDate.Ticks ) );
        data.Add( 0 );
        data.Add( Sent ? (byte) 1 : (byte) 2);
        data.Add( 0 );
        foreach( string folderPart in Folder ) {
            data.AddRange( Encoding.UTF8.GetBytes( folderPart ) );
            data.Add( 0 );
        }
        return data.ToArray();
    }
}
