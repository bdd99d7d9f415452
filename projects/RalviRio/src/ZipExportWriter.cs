/*
 * Writes named streams into a series of ZIP files in a target folder, starting a new file once the
 * current one has reached a size limit. AddToExport calls CheckZip before each entry, and CheckZip
 * closes the current archive and opens the next whenever none is open or the file stream has
 * reached the limit. Because the check runs only before an entry is added, a part can grow past
 * the limit by the size of its last entry. Dispose closes the part that is still open.
 */
using System;
using System.IO;
using Rebex.IO;
using Rebex.IO.Compression;
using RalviRio.Common;

internal sealed class ZipExportWriter : IDisposable {

    #region constructor

    public ZipExportWriter( string targetFolder, DateTime startTime, string commonFilename, long maxStreamSizeMB, string password ) {
        // The range check is inclusive at both ends. The largest value, 4096, gives 4096 * 1024 *
        // 1024 = 4,294,967,296 bytes, which still fits because the product is computed as a long.
        if( maxStreamSizeMB > MaxStreamSizeMB || maxStreamSizeMB < MinStreamSizeMB ) {
            throw new ArgumentOutOfRangeException( "maxStreamSizeMB" );
        }
        if( targetFolder == null) {
            throw new ArgumentNullException( "targetFolder" );
        }
        if( targetFolder == "" ) {
            throw new ArgumentException( "targetFolder" );
        }
        if( commonFilename == null) {
            throw new ArgumentNullException( "commonFilename" );
        }
        this.startTime = startTime;
        this.maxStreamSize = maxStreamSizeMB * 1024 * 1024;
        this.targetFolder = targetFolder;
        this.commonFilename = commonFilename;
        this.password = password;
        // An empty password is stored as null, so the archives get no password at all rather than
        // an empty one.
        if( this.password == string.Empty  ) {
            this.password = null;
        }

        if( !Directory.Exists( targetFolder ) ) {
            Directory.CreateDirectory( targetFolder );
        }

        options = new Rebex.IO.Compression.ZipArchiveOpenOptions();
        options.StreamCloseMode = Rebex.IO.Compression.ArchiveStreamCloseMode.OnArchiveClose;
        // Zip64 is forced for every part, so entries and parts over the classic 4 GB ZIP limits
        // can still be written.
        options.Options.Zip64Mode = Rebex.IO.Compression.Zip64Mode.ForceZip64;

    }

    #endregion

    #region constants

    public static readonly long MinStreamSizeMB = 10;
    public static readonly long MaxStreamSizeMB = 4096;
    private static readonly string defaultExtension = "mszip";

    #endregion

    #region operations

    public void AddToExport( Stream data, string fileName ) {
        if( data == null) {
            throw new ArgumentNullException( "data" );
        }
        if( fileName == null) {
            throw new ArgumentNullException( "fileName");
        }
        if( fileName.Length == 0 ) {
            throw new ArgumentException( "fileName" );
        }

        CheckZip();
        zipArchive.AddFile( data, fileName );
    }

    private void CheckZip() {
        // The first call finds targetStream null and opens part 1. After that, a new part starts
        // only once the bytes already written reach maxStreamSize.
        if( targetStream == null || targetStream.Length >= maxStreamSize ) {
            CloseZip();
            NextZip();
        }
    }

    private void NextZip() {
        string target = Path.Combine( targetFolder, string.Format( "{0}-{1:yyyyMMddHHmmss}-{2}.{3}",
                                        commonFilename, startTime, (++counter), defaultExtension ) );
        // CreateNew throws if a file with this name already exists.
        targetStream = new FileStream( target, FileMode.CreateNew );
        zipArchive = new ZipArchive( targetStream, options);
        zipArchive.CompressionLevel = 9;
        zipArchive.Password = password;
    }

    private void CloseZip() {
        try {
            zipArchive?.Close();
        }
        catch( Exception ex) {
            Logger.Exception( "Zip File failed to close", ex );
            throw;
        }
        finally {
            zipArchive = null;
            DisposeHelper.SafeDisposeAndNull( ref targetStream );
        }
    }

    public void Dispose() {
        CloseZip();
    }

    #endregion

    #region stream

    private readonly Rebex.IO.Compression.ZipArchiveOpenOptions options;
    private readonly string targetFolder;
    private readonly string commonFilename;
    private readonly string password;
    private readonly DateTime startTime;

    private Rebex.IO.Compression.ZipArchive zipArchive;
    private FileStream targetStream;
    private int counter;
    private readonly long maxStreamSize;
    #endregion
}
