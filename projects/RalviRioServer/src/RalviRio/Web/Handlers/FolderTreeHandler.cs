/*
 * Serves the archive folder tree to the browser as JSON arrays of nodes, plus a small HTML page
 * that refreshes the tree view. A request names a node through the "path" query value: "f/"
 * selects a folder, "c/" selects the saved-searches branch, and no value selects the root.
 * MakeResponseFile asks the service for one folder's children, AppendFolderTreeXsl reorders,
 * relabels and flags them, and WriteFolderTreeXsl emits them. At the root, WriteFolderTreeXsl
 * calls MakeResponseFile again for the user's own archive, so that node arrives with its children
 * already filled in. Node paths go out through EncodeFolderName and come back through
 * DecodeFolderName on the next request, so the two must stay exact inverses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Web.Core;

namespace RalviRio.Web.Handlers
{
	public sealed class FolderTreeHandler : HandlerBase
	{
		public FolderTreeHandler( IRalviRioService serviceClient )
			: base( serviceClient )
		{

		}


		public override void ProcessRequest( WebRequestContext context )
		{
			// A two-segment path ending in either tree resource name returns JSON nodes; the
			// archive-browser variant also gets the saved-searches node. Any other path gets the
			// refresh page.
			if ( context.RequestVPath.Length == 2 && context.RequestVPath[ 1 ] == "explorer-tree.xsl" )
			{
				this.MakeXslResponse( context, false );
			}
			else if ( context.RequestVPath.Length == 2 && context.RequestVPath[ 1 ] == "archive-browser-tree.xsl" )
			{
				this.MakeXslResponse( context, true );
			}
			else
			{
				this.MakeRefreshViewResponse( context );
			}
		}


		private void MakeRefreshViewResponse( WebRequestContext context )
		{
			// Sends a fixed HTML template whose script token is filled with the escaped
			// refresh-view script.
			string htmlFile = this.LoadTemplate( "File_Browser_Refresh.html" );
			HandlerBase.ReplaceToken( ref htmlFile, "#SCRIPT#", WebText.EscapeScript( ServiceStrings.FolderTreeRefreshView ) );
			context.Send( 200, "text/html", htmlFile );
		}


		/// <summary>
		/// Maps a node path to a token made only of letters, digits, '$', '-' and '_'. It keeps
		/// ASCII letters and digits, turns '/' into '$' and space into '-', and writes every other
		/// character as its UTF-16 code in hex between underscores. Example: "f/My Box." becomes
		/// "f$My-Box_2E_". Because '$', '-' and '_' are themselves hex-encoded, DecodeFolderName
		/// can invert the result exactly.
		/// </summary>
		private static string EncodeFolderName( string folderName )
		{
			if ( folderName == null )
				return null;

			StringBuilder encodedString = new StringBuilder();

			for ( int i = 0; i < folderName.Length; ++i )
			{
				char c = folderName[ i ];

				if ( ( c >= 'a' && c <= 'z' ) || ( c >= 'A' && c <= 'Z' ) || ( c >= '0' && c <= '9' ) )
				{
					encodedString.Append( c );
				}
				else if ( c == '/' )
				{
					encodedString.Append( '$' );
				}
				else if ( c == ' ' )
				{
					encodedString.Append( '-' );
				}
				else
				{
					encodedString.Append( "_" );
					encodedString.Append( ( (int)c ).ToString( "X", System.Globalization.CultureInfo.InvariantCulture ) );
					encodedString.Append( "_" );
				}
			}

			return encodedString.ToString();
		}


		/// <summary>
		/// Inverts EncodeFolderName: "_hex_" becomes that character, '$' becomes '/', '-' becomes a
		/// space, and anything else is copied. A '_' with no closing '_', with nothing between the
		/// underscores, or with non-hex text is dropped and scanning continues after it. Example:
		/// "_E4_" gives 'ä'. A null input gives null.
		/// </summary>
		private static string DecodeFolderName( string folderName )
		{
			if ( folderName == null )
				return null;

			StringBuilder decodedString = new StringBuilder();
			int i = 0;

			while ( i < folderName.Length )
			{
				char c = folderName[ i ];

				if ( c == '_' )
				{
					bool encodedCharFound = false;

					if ( i < folderName.Length - 1 )
					{
						int next = folderName.IndexOf( '_', i + 1 );

						if ( next != -1 )
						{
							int lengthOfNumberString = next - i - 1;

							if ( lengthOfNumberString > 0 )
							{
								if ( Int32.TryParse( folderName.Substring( i + 1, lengthOfNumberString ), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out int charValue ) )
								{
									decodedString.Append( (char)charValue );
									encodedCharFound = true;
									// Resumes scanning after the closing underscore, so the hex
									// digits are not copied again as plain text.
									i = next + 1;
								}
							}
						}
					}

					if ( !encodedCharFound )
						++i;
				}
				else if ( c == '$' )
				{
					decodedString.Append( '/' );
					++i;
				}
				else if ( c == '-' )
				{
					decodedString.Append( ' ' );
					++i;
				}
				else
				{
					decodedString.Append( c );
					++i;
				}
			}

			return decodedString.ToString();
		}




		/// <summary>
		/// One tree node before output. Name is the caption, FolderPath carries its "f/" or "c/"
		/// prefix, and MarkedRed adds the red class and "no" title in the JSON.
		/// </summary>
		private sealed class LeafFolder : IComparable<LeafFolder>
		{
			public string Name;
			public string FolderPath;
			public bool MarkedRed;


			public LeafFolder( string name, string path, bool red )
			{
				this.Name = name;
				this.FolderPath = path;
				this.MarkedRed = red;
			}


			/// <summary>
			/// Used by List.Sort for saved searches; it orders by caption, ignoring case, under the
			/// current culture.
			/// </summary>
			public int CompareTo( LeafFolder other )
			{
				return String.Compare( this.Name, other.Name, StringComparison.CurrentCultureIgnoreCase );
			}
		}


		private void MakeXslResponse( WebRequestContext context, bool archiveBrowser )
		{
			// The path is first decoded from the tree token form, then URL-decoded.
			string path = UrlText.Decode( DecodeFolderName( context.RequestQueryString[ "path" ] ) );

			WebResponseWriter response = new WebResponseWriter( context );
			TreeJsonWriter writer = new TreeJsonWriter( response.TextWriter );

			if ( path != null && path.StartsWith( "c/", StringComparison.Ordinal ) )
			{
				// Only "c/" with nothing decodable after it lists saved searches; any other "c/"
				// path returns an empty array.
				if ( UrlText.Decode( path.Substring( 2 ) ) == null )
				{
					this.MakeResponseForCloudConnect( writer );
				}
				else
				{
					this.MakeResponseForNetworkAccess( writer );
				}
			}
			else
			{
				string folderPath = null;
				if ( path != null && path.StartsWith( "f/", StringComparison.Ordinal ) )
				{
					folderPath = UrlText.Decode( path.Substring( 2 ) );
				}

				if ( folderPath != null )
				{
					// Splitting and rejoining normalises the folder path before it is used as a
					// service key and as the prefix for child paths.
					folderPath = PathUtility.JoinPath( PathUtility.SplitPath( folderPath ) );
				}

				folderPath = this.MakeResponseFile( writer, folderPath, archiveBrowser );
			}

			response.Send( 200, "text/xml" );
		}


		/// <summary>
		/// Fetches folderPath's node from the service, collects each child's caption and full path,
		/// and sorts them by caption ignoring case. For a non-root folder the child path is
		/// prefixed with the parent: folder "A" with child "B" gives "A/B". Depth is the number of
		/// path segments, 0 for the root.
		/// </summary>
		private string MakeResponseFile( TreeJsonWriter writer, string folderPath, bool archiveBrowser )
		{
			string[] folderPathNodes;

			if ( folderPath != null )
			{
				folderPathNodes = PathUtility.SplitPath( folderPath );
			}
			else
			{
				folderPathNodes = null;
			}

			FolderTreeNode xmlFolder = this.Service.GetFolderTree( folderPath, 1, true );

			List<KeyValuePair<string, string>> leafFolders = new List<KeyValuePair<string, string>>();
			if ( xmlFolder.HasChildFolders )
			{
				foreach ( FolderTreeNode childNode in xmlFolder.ChildFolders )
				{
					string childName = childNode.Name;
					string childFullName = childNode.FullName;

					if ( folderPath != null )
					{
						childFullName = folderPath + "/" + childNode.FullName;
					}

					leafFolders.Add( new KeyValuePair<string, string>( childName, childFullName ) );
				}

				leafFolders.Sort( ( a, b ) => { return String.Compare( a.Key, b.Key, StringComparison.CurrentCultureIgnoreCase ); } );
			}

			this.AppendFolderTreeXsl( writer, ( folderPathNodes != null ) ? folderPathNodes.Length : 0, leafFolders, archiveBrowser );

			return folderPath;
		}


		/// <summary>
		/// isServiceProvider is computed only for administrators, so red marking never applies to
		/// other users.
		/// </summary>
		private void AppendFolderTreeXsl( TreeJsonWriter writer, int depth, List<KeyValuePair<string, string>> leafFolders, bool archiveBrowser )
		{
			bool isServiceProvider = false;

			if ( this.Service.IsAdministrator() )
			{
				isServiceProvider = ( this.Service.GetValueFromConfiguration( "ProductType" ) == "ServiceProviderEdition" );
			}

			List<LeafFolder> myLeafFolders = new List<LeafFolder>();

			foreach ( var folder in leafFolders )
			{
				myLeafFolders.Add( new LeafFolder( folder.Key, "f/" + folder.Value, false ) );
			}

			LeafFolder myArchive = null;
			// Root level: the user's store folder moves to the front and is renamed to the
			// localized "my archive" caption. Other captions are localized, and those folders are
			// marked red for service-provider administrators.
			if ( depth == 0 )
			{
				string myArchiveName = this.Service.GetStoreFolderName();

				// Matching the store name ignores case in the invariant culture, unlike the
				// current-culture sort, so the lookup gives the same result under every UI
				// language.
				int myArchiveIndex = myLeafFolders.FindIndex( a => { return ( String.Compare( a.Name, myArchiveName, StringComparison.InvariantCultureIgnoreCase ) == 0 ); } );
				if ( myArchiveIndex != -1 )
				{
					myArchive = myLeafFolders[ myArchiveIndex ];
					if ( myArchiveIndex != 0 )
					{
						myLeafFolders.RemoveAt( myArchiveIndex );
						myLeafFolders.Insert( 0, myArchive );
					}
				}

				foreach ( LeafFolder folder in myLeafFolders )
				{
					if ( ReferenceEquals( folder, myArchive ) )
					{
						folder.Name = ServiceStrings.FolderMyArchive;
					}
					else
					{
						folder.Name = ServiceStrings.GetString( folder.Name );
						if ( isServiceProvider )
						{
							folder.MarkedRed = true;
						}
					}
				}

				if ( archiveBrowser )
				{
					LeafFolder savedSearchesFolder = new LeafFolder( ServiceStrings.FolderSavedSearches, "c/", false );
					// Saved searches sits at index 1, directly after the first folder, which is
					// the user's archive when it was found, or alone when the root has no folders.
					if ( myLeafFolders.Count == 0 )
					{
						myLeafFolders.Add( savedSearchesFolder );
					}
					else
					{
						myLeafFolders.Insert( 1, savedSearchesFolder );
					}
				}
			}
			else if ( isServiceProvider )
			{
				// Below the root, a service-provider administrator sees red on each folder whose
				// path is not similar to their own store folder path.
				string storeFolderPath = PathUtility.GetFullPath( this.Service.GetStoreFolderName() );
				foreach ( LeafFolder folder in myLeafFolders )
				{
					if ( folder.FolderPath != null && folder.FolderPath.StartsWith( "f/", StringComparison.Ordinal ) )
					{
						if ( !PathUtility.IsSimilarTo( folder.FolderPath.Substring( 2 ), storeFolderPath ) )
						{
							folder.MarkedRed = true;
						}
					}
				}
			}


			// myArchive is non-null only at the root, so at most one level of children is nested.
			// The recursive MakeResponseFile call runs with depth above 0 and passes no expanded
			// folder.
			this.WriteFolderTreeXsl( writer, myLeafFolders, myArchive, archiveBrowser );
		}


		private void MakeResponseForCloudConnect( TreeJsonWriter writer )
		{
			List<LeafFolder> folderList = new List<LeafFolder>();

			// Saved searches are the item names stored under the user's store folder in
			// "SavedSearches". Blank names are skipped, and each node path is "c/" plus the name.
			foreach ( String connectionName in this.Service.GetItemNames( this.Service.GetStoreFolderName(), "SavedSearches" ) )
			{
				if ( connectionName.Trim() != String.Empty )
				{
					folderList.Add( new LeafFolder( connectionName, "c/" + connectionName, false ) );
				}
			}

			folderList.Sort();

			this.WriteFolderTreeXsl( writer, folderList, null, false );
		}


		private void MakeResponseForNetworkAccess( TreeJsonWriter writer )
		{
			this.WriteFolderTreeXsl( writer, new List<LeafFolder>(), null, false );
		}


		/// <summary>
		/// Writes each node as {"leaf":{"path":…},"data":{"caption":…},"state":…}. Red nodes also
		/// get "leaf":{"class":"red"} and "title":"no" inside data. Separators are written by hand,
		/// so every property after the first in an object needs a WriteSeparator call before it.
		/// </summary>
		private void WriteFolderTreeXsl( TreeJsonWriter writer, List<LeafFolder> leafFolders, LeafFolder expandedFolder, bool archiveBrowser )
		{
			writer.BeginArray();

			bool first = true;
			for ( int i = 0; i < leafFolders.Count; ++i )
			{
				LeafFolder folder = leafFolders[ i ];

				if ( !first )
				{
					writer.WriteSeparator();
				}
				else
				{
					first = false;
				}

				writer.BeginObject();

				writer.WritePropertyName( "leaf" );
				writer.BeginObject();
				writer.WritePropertyName( "path" );
				writer.WriteValue( FolderTreeHandler.EncodeFolderName( folder.FolderPath ) );
				writer.EndObject();

				writer.WriteSeparator();
				writer.WritePropertyName( "data" );
				writer.BeginObject();
				writer.WritePropertyName( "caption" );
				// Captions are HTML-encoded because the client places them into markup.
				writer.WriteValue( HttpUtility.HtmlEncode( folder.Name ) );

				if ( folder.MarkedRed )
				{
					writer.WriteSeparator();
					writer.WritePropertyName( "leaf" );
					writer.BeginObject();
					writer.WritePropertyName( "class" );
					writer.WriteValue( "red" );
					writer.EndObject();

					writer.WriteSeparator();
					writer.WritePropertyName( "title" );
					writer.WriteValue( "no" );
				}

				writer.EndObject();

				writer.WriteSeparator();
				writer.WritePropertyName( "state" );

				// Only the expanded folder with an "f/" path gets "expanded" and a nested
				// "children" array built from its folder path without the prefix. Every other node
				// is "empty" and is fetched when the user opens it.
				if ( ReferenceEquals( folder, expandedFolder ) && folder.FolderPath != null && folder.FolderPath.StartsWith( "f/", StringComparison.Ordinal ) )
				{
					writer.WriteValue( "expanded" );
					writer.WriteSeparator();
					writer.WritePropertyName( "children" );

					this.MakeResponseFile( writer, folder.FolderPath.Substring( 2 ), archiveBrowser );
				}
				else
				{
					writer.WriteValue( "empty" );
				}

				writer.EndObject();
			}

			writer.EndArray();
		}
	}
}
