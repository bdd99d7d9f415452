/*
 * Turns a message list into a tree of virtual folders and files for export, then writes each
 * message to disk as EML or Outlook MSG depending on Format, with an optional signature file.
 * Subclasses supply the messages through BuildMessageList. CreateVirtualFolder places one file per
 * message into folders that mirror the message's source folder path, unless Flat is set, and
 * stores the MessageItem on the file. CopyVirtualFile later reads that MessageItem back to fetch
 * the message from the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using RalviRio;
using RalviRio.Common.Types;
using RalviRio.Common.Types.MailSignature;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using RalviRio.Extensions;
using SR_ExportCommon = RalviRio.Connectors.ExportCommon.SR;

internal abstract class VirtualFolderExportScope : ExportScope
{
	private bool flat;

	private MailSigner mailSigner;

	protected abstract MessageList2 BuildMessageList();

	public VirtualFolderExportScope(IServerContext host)
		: base(host)
	{
	}

	public bool Flat
	{
		get {
			return flat; }
		set {
			flat = value; }
	}

	public MailSigner MailSigner
	{
		get {
			return mailSigner; }
		set {
			mailSigner = value; }
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void Uninitialize()
	{
		base.Uninitialize();
	}

	public override VirtualFolder CreateVirtualFolder()
	{
		MessageList2 messageList = BuildMessageList();
		if (messageList == null) {
			throw new InvalidOperationException("messageList is null");
		}
		VirtualFolder vfolder = new VirtualFolder();
		vfolder.Name = GetDisplayText();
		Dictionary<String, VirtualFolder> vfolderFolderMap = new Dictionary<string, VirtualFolder>();
		foreach (MessageItem merow in messageList) {
			VirtualFolder folder = null;
			// Caches the virtual folder built for each distinct source folder string, so each path
			// is decoded once. Messages with no folder go to the root.
			if (merow.Folder != null && vfolderFolderMap.ContainsKey(merow.Folder)) {
				folder = vfolderFolderMap[merow.Folder];
			} else {
				folder = vfolder;
				// In flat mode, or when the folder is null, the message stays in the root and
				// nothing is cached.
				if (!flat && merow.Folder != null) {
					String[] path = PathEncoder.ToPath(merow.Folder);
					// On the Home product the first path segment is skipped, so the path [a, b, c]
					// becomes b/c under the root instead of a/b/c.
					for (int pathIndex = (ProductInfo.ProductType == ProductType.Home ? 1 : 0); pathIndex < path.Length; pathIndex++) {
						String pathPart = path[pathIndex];
						StringBuilder sb = new StringBuilder();
						foreach (char c in pathPart) {
							// Each character in FileNameRules.InvalidChars becomes '_'. Two
							// segments that differ only in such characters therefore merge into
							// one folder.
							if (Array.IndexOf(FileNameRules.InvalidChars, c) == -1) {
								sb.Append(c);
							} else {
								sb.Append('_');
							}
						}
						String mangled = sb.ToString();
						// An existing child with the same mangled name is reused, so messages from
						// the same path share one folder.
						VirtualFolder nf = folder.FindFolder(mangled);
						if (nf == null) {
							nf = new VirtualFolder();
							nf.Name = mangled;
							folder.Folders.Add(nf);
							nf.ParentFolder = folder;
						}
						folder = nf;
					}
					vfolderFolderMap[merow.Folder] = folder;
				}
			}
			VirtualFile file = new VirtualFile();
			String extension = (Format == "MSG" ? ".msg" : ".eml");
			// For example, Gid 3 and Mid 17 in EML format give "message-3-17.eml".
			file.Name = String.Format("message-{0}-{1}{2}", merow.Gid, merow.Mid, extension);
			file.ProviderData = merow;
			file.Type = "message/rfc822";
			folder.Files.Add(file);
		}
		return vfolder;
	}

	public override void CopyVirtualFile(VirtualFile source, String destination)
	{
		MessageItem merow = (MessageItem)source.ProviderData;
		if (Format != "MSG") {
			using (MSMemoryStream str = Host.Service.MessageRetrieveMimeStream(merow.Gid, merow.Mid, true)) {
				str.Seek(0, SeekOrigin.Begin);
				if (MailSigner != null) {
					MailSigner.SignAndSaveSignature(StreamHelper.ToByteArray(str), destination + ".sig");
					// The stream is rewound after signing so the file copy starts from the first
					// byte.
					str.Seek(0, SeekOrigin.Begin);
					Logger.Info("Saved signature for message $:$ at $", merow.Gid, merow.Mid, destination + ".sig");
				}
				using (FileStream file = FileHelper.OpenCreate(destination)) {
					StreamHelper.CopyToEnd(str, file);
				}
			}
			Logger.Info("Materialized message $:$ as RFC822 file at $", merow.Gid, merow.Mid, destination);
		} else {
			using (MSMemoryStream str = Host.Service.MessageRetrieveMimeStream(merow.Gid, merow.Mid, false)) {
				str.Seek(0, SeekOrigin.Begin);
				// Converts the MIME stream to an Outlook MSG using the major version returned by
				// OutlookVersionInfo.
				using (MSMemoryStream msgStream = OutlookConverter.ToOutlookMsg(str, OutlookVersionInfo.GetOutlookVersion().Major)) {
					msgStream.Seek(0, SeekOrigin.Begin);
					if (MailSigner != null) {
						MailSigner.SignAndSaveSignature(StreamHelper.ToByteArray(msgStream), destination + ".sig");
						msgStream.Seek(0, SeekOrigin.Begin);
						Logger.Info("Saved signature for message $:$ at $", merow.Gid, merow.Mid, destination + ".sig");
					}
					using (Stream file = FileHelper.OpenCreate(destination)) {
						StreamHelper.CopyToEnd(msgStream, file);
					}
				}
				Logger.Info("Materialized message $:$ as Outlook MSG file at $", merow.Gid, merow.Mid, destination);
			}
		}
	}

	protected String BuildDisplayText(String name)
	{
		// Any Format other than "MSG" is treated as EML, the same as in CreateVirtualFolder and
		// CopyVirtualFile.
		if (Format == "MSG") {
			return SR_ExportCommon.ScopeDisplayMsgFiles(name);
		}
		return SR_ExportCommon.ScopeDisplayEmlFiles(name);
	}
}
