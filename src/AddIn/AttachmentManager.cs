using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Office.Interop.Outlook;

using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Exception = System.Exception;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
	/// <summary>
	/// Sorts a mail item's attachments by file name ending into voice (.wav) and fax (.tif or
	/// .tiff) files, and saves the matching attachments locally.
	/// </summary>
	public class AttachmentManager : IAttachmentManager
	{
		private const String WAV_FILE = ".wav";
		/// <summary>
		/// ".tiff" and ".tif" are both passed, so either fax spelling is found. Matching is a
		/// case-insensitive check on the end of the name.
		/// </summary>
		private const String TIFF_FILE = ".tiff";
		private const String TIF_FILE = ".tif";

		#region [ methods ]

		/// <summary>
		/// Get attached sound file path in mail item.
		/// </summary>
		/// <param name="mailItem">the handled mail item</param>
		/// <returns>a list of sound fileInfo.</returns>
		public List<FileInfo> GetAttachedSoundPath(Object mailItem)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			// Every ".wav" attachment is saved to disk as a side effect of this call, not only
			// listed.
			return GetSpecificAttachedFilePath(mailItem, WAV_FILE);
		}

		/// <summary>
		/// Get attached fax file path in mail item.
		/// </summary>
		/// <param name="mailItem">the handled mail item</param>
		/// <returns>a list of Fax fileInfo.</returns>
		public List<FileInfo> GetAttachedFaxPath(Object mailItem)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			return GetSpecificAttachedFilePath(mailItem, TIFF_FILE, TIF_FILE);
		}

		/// <summary>
		/// Get Message Type 
		/// </summary>
		/// <param name="mailItem">the handled mail item</param>
		/// <returns>the message type derived from the attachments.</returns>
		public MessageType GetMessageType(Object mailItem)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			MessageType retValue = MessageType.UNKNOWN;

			List<String> soundList = GetSpecificAttachedFileName(mailItem, WAV_FILE);
			List<String> faxList = GetSpecificAttachedFileName(mailItem, TIFF_FILE, TIF_FILE);

			// Both lists are always created by GetSpecificAttachedFileName, so this check only
			// guards against that changing.
			if (faxList != null && soundList != null)
			{
				// Only exact counts classify a message. For example, 2 faxes, or 1 fax with 2
				// sounds, or 3 sounds all stay UNKNOWN. A message with no attachments is UNKNOWN
				// too.
				if (faxList.Count == 1 && soundList.Count == 0)
				{
					retValue = MessageType.FAX;	
				}
				else if (faxList.Count == 1 && soundList.Count == 1)
				{
					retValue = MessageType.FAX_AND_SOUND;
				}
				else if (faxList.Count == 0 && soundList.Count == 1)
				{
					retValue = MessageType.SOUND;
				}
				else if (faxList.Count == 0 && soundList.Count == 2)
				{
					// Two sound files and no fax means one voice message in two versions. The
					// playback button offers a menu for this type.
					retValue = MessageType.SOUND_CONVERT;
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			return retValue;
		}

		/// <summary>
		/// Get Specific attached file name in mail item.
		/// </summary>
		/// <param name="mailItem">the handled mail item</param>
		/// <param name="fileTypeList">the specified file type list</param>
		/// <returns>a list of file name.</returns>
		private static List<String> GetSpecificAttachedFileName(Object mailItem, params String[] fileTypeList)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			List<String> retValue = new List<String>();
			// Anything that is not an Outlook MailItem yields an empty list rather than an
			// exception.
			MailItem outlookMailItem = mailItem as MailItem;

			if (outlookMailItem != null)
			{
				///List of attachments in our mail item. We are interested only in the specified file types
				foreach (Attachment attach in outlookMailItem.Attachments)
				{
					if (attach != null)
					{
						// Attachments without a file name, such as embedded items, cannot be
						// matched by extension and are skipped.
						if (!String.IsNullOrEmpty(attach.FileName))
						{
							if (IsMatchFileType(attach.FileName, fileTypeList))
							{
								retValue.Add(attach.FileName);
							}
						}
					}
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			return retValue;
		}

		/// <summary>
		/// Get Specific attached file path in mail item.
		/// </summary>
		/// <param name="mailItem">the handled mail item</param>
		/// <param name="fileTypeList">the specified file type list</param>
		/// <returns>a list of file info.</returns>
		private static List<FileInfo> GetSpecificAttachedFilePath(Object mailItem, params String[] fileTypeList)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			List<FileInfo> retValue = new List<FileInfo>();
			MailItem outlookMailItem = mailItem as MailItem;
			
			if (outlookMailItem != null)
			{
				///List of attachments in our mail item. We are interested only in the specified file types
				foreach (Attachment attach in outlookMailItem.Attachments)
				{
					if (attach != null)
					{
						if (!String.IsNullOrEmpty(attach.FileName))
						{
							if (IsMatchFileType(attach.FileName, fileTypeList))
							{
								// Only the bare file name is kept, so two attachments with the
								// same name in one message save to the same path.
								String path = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + "\\" + Path.GetFileName(attach.FileName);

								try
								{
									///Save the attached file into the internet cache directory
									attach.SaveAsFile(path);
								}
								catch (FileLoadException fileEx)
								{
									ErrorLog.Instance.Fatal(MethodInfo.GetCurrentMethod(), fileEx.Message, fileEx);
								}
								catch (Exception ex)
								{
									ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
								}

								// This runs even when saving failed. The returned FileInfo may
								// then point to a file that does not exist, so callers should
								// check Exists.
								try
								{
									FileInfo info = new FileInfo(path);

									retValue.Add(info);
								}
								catch (Exception ex)
								{
									ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
								}
							}
						}
					}
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			return retValue;
		}

		/// <summary>
		/// To check whether the file type is in our list
		/// </summary>
		/// <param name="fileName">the checked file name</param>
		/// <param name="fileTypeList">the file type list</param>
		/// <returns>true: in the list; false: not in the list</returns>
		private static Boolean IsMatchFileType(string fileName, params String[] fileTypeList)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			Boolean retValue = false;

			if (!String.IsNullOrEmpty(fileName) && fileTypeList != null)
			{
				foreach (String fileTypeName in fileTypeList)
				{
					// For example, "msg.WAV" matches ".wav", and "a.tiff" matches ".tiff" but not
					// ".tif".
					if (fileName.EndsWith(fileTypeName, StringComparison.OrdinalIgnoreCase))
					{
						retValue = true;
						break;
					}
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
			return retValue;
		}
		#endregion

	}
}
