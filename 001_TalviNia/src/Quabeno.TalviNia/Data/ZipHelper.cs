/*
 * Streams SharePoint files to the browser of the given page. A single file is sent as is. Several
 * files are packed into a temporary zip archive on disk, which is then sent under a generated
 * name. ServeFiles hands each file, or the document a link resolves to, to AddFile, which writes
 * into the archive held in zipArchive and records names in usedFileNames. Because every multi-file
 * call resets these shared fields, one instance must not serve two requests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web.UI;
using Quabeno.TalviNia.Services;
using Microsoft.SharePoint;

namespace Quabeno.TalviNia.Data
{
    /// <summary>
    /// Helps when serving zipped files
    /// </summary>
    public class ZipHelper 
    {
        public bool ServeFiles( SPFile[] files, SPUser owner, Page page, string zipBaseName )
        { 
            // Cleared per call so names from an earlier download do not force GUID renames in this
            // one.
            usedFileNames = new List<string>();

            // store current accessdenied settings
            bool currentAccessDeniedSetting = SPSecurity.CatchAccessDeniedException;

            bool success = false;

            try
            {
                // Set to false so access-denied failures surface as UnauthorizedAccessException
                // for the catch blocks below; the finally block restores the caller's setting.
                SPSecurity.CatchAccessDeniedException = false;

                if ( files.Length == 1 )
                {
                    // serve without zip
                    SPFile f = files[0];
                    try
                    {
                        if ( FileService.IsLinkToDocument( f ) )
                        {
                            // For a link, success is whatever the resolver returns, and the
                            // resolved document is sent under its own name.
                            success = FileService.ResolveLinkToDocument( f, owner, resolvedFile =>
                            {
                                FileService.StreamDownload( page, resolvedFile.Name, resolvedFile.OpenBinaryStream() );
                            } );
                        }
                        else
                        {
                            FileService.StreamDownload( page, f.Name, f.OpenBinaryStream() );
                            success = true;
                        }
                    }
                    catch ( UnauthorizedAccessException )
                    {
                        LoggingService.Instance.LogUnexpected( "Cannot add file \"" + f.Url + "\" to zip: Access to file was denied." );
                    }
                    catch ( Exception ex )
                    {
                        LoggingService.Instance.LogUnexpected( "Cannot add file \"" + f.Url + "\" to zip: " + ex.ToString() );
                    }
                }
                else
                {
                    // zip creation must run elevated
                    SPSecurity.RunWithElevatedPrivileges( delegate()
                    {
                        // Set to false by a disconnected client or by any failing file; the
                        // archive is sent only while this stays true.
                        bool allOk = true;

                        string tempFileName = Path.GetTempFileName();
                        using ( FileStream zipTempStream = new FileStream( tempFileName, FileMode.Create ) )
                        {
                            // The archive owns the temp stream because leaveOpen is false, and a
                            // zip's directory is only written when the archive is disposed. That
                            // is why the file is read back only after both using blocks have
                            // ended.
                            using ( zipArchive = new ZipArchive( zipTempStream, ZipArchiveMode.Create, false, Encoding.UTF8 ) )
                            {
                                foreach ( SPFile f in files )
                                {
                                    try
                                    {
                                        // Checked before each file so that an abandoned request
                                        // stops building the archive and the call returns false.
                                        if ( page.Response.IsClientConnected )
                                        {
                                            if ( FileService.IsLinkToDocument( f ) )
                                            {
                                                FileService.ResolveLinkToDocument( f, owner, resolvedFile =>
                                                {
                                                    AddFile( resolvedFile );
                                                } );
                                            }
                                            else
                                            {
                                                AddFile( f );
                                            }
                                        }
                                        else
                                        {
                                            allOk = false;
                                            break;
                                        }
                                    }
                                    catch ( UnauthorizedAccessException )
                                    {
                                        // A failing file is logged and the loop continues with the
                                        // next one, but the finished archive is then discarded
                                        // instead of sent.
                                        LoggingService.Instance.LogUnexpected( "Cannot add file \"" + f.Url + "\" to zip: Access to file was denied." );
                                        allOk = false;
                                    }
                                    catch ( Exception ex )
                                    {
                                        LoggingService.Instance.LogUnexpected( "Cannot add file \"" + f.Url + "\" to zip: " + ex.ToString() );
                                        allOk = false;
                                    }
                                }
                            }
                        }

                        if ( File.Exists( tempFileName ) )
                        {
                            if ( allOk )
                            {
                                // The read stream must be closed before File.Delete can remove the
                                // file, so the delete follows this block.
                                using ( FileStream readerFs = new FileStream( tempFileName, FileMode.Open ) )
                                {
                                    FileService.StreamDownload( page, GenerateZipFileName( zipBaseName ), readerFs );
                                }
                                File.Delete( tempFileName );

                                success = true;
                            }
                            else
                            {
                                File.Delete( tempFileName );
                            }
                        }
                    } );
                }
            }
            catch ( Exception ex )
            {
                // Errors outside the per-file handlers, such as a failure creating the temp file,
                // end here and leave success false.
                LoggingService.Instance.LogUnexpected( "Error while creating zip: " + ex.ToString() );
            }
            finally
            {
                // revert accessdenied settings
                SPSecurity.CatchAccessDeniedException = currentAccessDeniedSetting;
            }

            return success;
        }

        List<string> usedFileNames = new List<string>();
        ZipArchive zipArchive;

        /// <summary>
        /// Must run only inside ServeFiles while zipArchive is open. Files that are null or do not
        /// exist are skipped silently.
        /// </summary>
        private void AddFile( SPFile file )
        {
            if ( file == null || !file.Exists )
            {
                return;
            }

            string extension = Path.GetExtension( file.Name );
            string fileName = file.Name.ToLowerInvariant();

            // Names are compared in lowercase. On a clash the file gets a random GUID name that
            // keeps its original extension, so Report.PDF followed by report.pdf yields report.pdf
            // and a GUID ending in .PDF.
            while ( usedFileNames.Contains( fileName ) )
            {
                fileName = Guid.NewGuid().ToString( "D" ) + extension;
            }

            usedFileNames.Add( fileName );

            ZipArchiveEntry e = zipArchive.CreateEntry( fileName, CompressionLevel.NoCompression );

            using ( Stream spStream = file.OpenBinaryStream() )
            {
                using ( Stream zipStream = e.Open() )
                {
                    spStream.CopyTo( zipStream );
                }
            }
        }

        /// <summary>
        /// The base name is lowercased, invalid file-name characters become underscores and spaces
        /// are removed, then a local yyyyMMddHHmm stamp and .zip are appended. For example, Q1/Q2
        /// Report becomes q1_q2report_, then the 12-digit stamp, then .zip. A null or empty name
        /// becomes files_ plus the stamp.
        /// </summary>
        private string GenerateZipFileName( string baseName )
        {
            if ( !string.IsNullOrEmpty( baseName ) )
            {
                foreach ( char c in Path.GetInvalidFileNameChars() )
                {
                    baseName = baseName.ToLowerInvariant();
                    string s = c.ToString().ToLowerInvariant();

                    if ( baseName.Contains( s ) )
                    {
                        baseName = baseName.Replace( c, '_' );
                    }
                }

                baseName = baseName.Replace( " ", string.Empty );
            }
            else
            {
                baseName = "files";
            }

            return baseName + "_" + DateTime.Now.ToString( "yyyyMMddHHmm" ) + ".zip";
        }
    }
}
