/*
 * Translates between entry access and mapping flags and their text forms. GetEntryFlagsCodeSyntax
 * turns an EntryFlags value into ACCESS_ and OBJACCESS_ names joined by " | ". GetAccessFlags
 * parses access text such as "ro", "RDPREOP,WROP" or "R(W)" into EntryFlags, together with the
 * matching optional-access test flags. The two methods share no state; EdsFileHandler calls
 * GetAccessFlags for every AccessType key.
 */
using System;
using System.Linq;

namespace ET9300Utilities.ApplicationHandler
{
	public static class EntryFlagsHandler
	{
		#region Methods
		/// <summary>
		/// When every bit of rw is set, rw wins outright. Otherwise read and write are chosen
		/// separately, each as either the whole-direction flag or any mix of per-state flags. Each
		/// part is appended as " | NAME" and the final Trim calls strip the leading separator, so
		/// rP plus rO gives "ACCESS_READ_PREOP | ACCESS_READ_OP". Mapping, backup and setting names
		/// follow the access part.
		/// </summary>
		public static string GetEntryFlagsCodeSyntax(EntryFlags flag)
		{
			// 1. Access
			string code = string.Empty;
			
			if(flag.HasFlag(EntryFlags.rw))
			{
				code = "ACCESS_READWRITE";
			}
			else
			{
				if(flag.HasFlag(EntryFlags.ronly))
				{
					code = "ACCESS_READ";
				}
				else
				{
					if(flag.HasFlag(EntryFlags.rP))
						code = "ACCESS_READ_PREOP";
					
					if(flag.HasFlag(EntryFlags.rS))
						code = string.Format("{0} | ACCESS_READ_SAFEOP", code);
					
					if(flag.HasFlag(EntryFlags.rO))
						code = string.Format("{0} | ACCESS_READ_OP", code);
				}

				if(flag.HasFlag(EntryFlags.wonly))
				{
					code = string.Format("{0} | ACCESS_WRITE", code);
				}
				else
				{
					if(flag.HasFlag(EntryFlags.wP))
						code = string.Format("{0} | ACCESS_WRITE_PREOP", code);
					
					if(flag.HasFlag(EntryFlags.wS))
						code = string.Format("{0}| ACCESS_WRITE_SAFEOP", code);
					
					if(flag.HasFlag(EntryFlags.wO))
						code = string.Format("{0} | ACCESS_WRITE_OP", code);
				}
			}
			
			// 2. pdo mapping
			if(flag.HasFlag(EntryFlags.mapRxPDO))
				code = string.Format("{0} | OBJACCESS_RXPDOMAPPING", code);
			
			if(flag.HasFlag(EntryFlags.mapTxPDO))
				code = string.Format("{0} | OBJACCESS_TXPDOMAPPING", code);
			
			// 3. backup
			if(flag.HasFlag(EntryFlags.backup))
				code = string.Format("{0} | OBJACCESS_BACKUP", code);
			
			// 4. setting
			if(flag.HasFlag(EntryFlags.setting))
				code = string.Format("{0} | OBJACCESS_SETTINGS", code);

			// An empty result becomes "0x0000".
			if(string.IsNullOrEmpty(code))
				code = "0x0000";
			
			return code.Trim().Trim(new char[] {'|'});
		}
		/// <summary>
		/// Returns none for both outputs when the text is null. Matching ignores case because the
		/// text is upper-cased first.
		/// </summary>
		public static EntryFlags GetAccessFlags(string accessSyntax, out Tests.TestFlags testflags)
		{
			EntryFlags Result = EntryFlags.none;
			testflags = Tests.TestFlags.none;
			
			if (accessSyntax == null)
				return Result;
			
			bool read = false;
			bool write = false;
			
			accessSyntax = accessSyntax.ToUpper();
			
			// A letter in parentheses marks that direction as optional: "R(W)" becomes "RW" and
			// sets the three write-optional test flags.
			if (accessSyntax.Contains("(R)"))
			{
				accessSyntax = accessSyntax.Replace("(R)", "R");
				
				testflags |= Tests.TestFlags.rP_optional;
				testflags |= Tests.TestFlags.rS_optional;
				testflags |= Tests.TestFlags.rO_optional;
			}
			
			if (accessSyntax.Contains("(W)"))
			{
				accessSyntax = accessSyntax.Replace("(W)", "W");
				
				testflags |= Tests.TestFlags.wP_optional;
				testflags |= Tests.TestFlags.wS_optional;
				testflags |= Tests.TestFlags.wO_optional;
			}
			
			// An empty text is read as "RO"; empty tokens between separators (", ") are skipped.
			string[] accessFlags = accessSyntax.Trim().Split(new string[] { ";", ",", " ", "|" }, accessSyntax.Trim().Length > 0 ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			// RO, WO and RW assign the whole result, replacing bits set by earlier tokens. Any
			// other token must start with WR or RD and adds per-state bits.
			for (int i = 0; i < accessFlags.Length; i++)
			{
				string value;
				switch (accessFlags[i])
				{
					case "":
					case "RO":
						// The read and write guards are set only by RD and WR tokens, so "RDOP,RO"
						// throws while "RO,RDOP" does not.
						if (read)
							throw new Exception("Read already defined defined 'RO' will overwrite the existing flags");
						Result = EntryFlags.ronly;
						continue;
					case "WO":
						if (write)
							throw new Exception("Write already defined defined 'WO' will overwrite the existing flags");
						Result = EntryFlags.wonly;
						continue;
					case "RW":
						if (read || write)
							throw new Exception("Read/Write already defined defined 'RW' will overwrite the existing flags");
						Result = EntryFlags.rw;
						continue;
					default:
						value = accessFlags[i].Trim();
						if (!value.StartsWith("WR") && !value.StartsWith("RD"))
							throw new Exception("Unsupported Access Syntax \"" + accessFlags[i] + "\"");
						break;
				}
				
				if (value.StartsWith("WR"))
				{
					if (write)
						throw new Exception("Write access defined twice \"" + accessSyntax + "\"");
					Result &= ~(EntryFlags.wP | EntryFlags.wS | EntryFlags.wO);
					write = true;
					
					// Matched state names are removed so the final "OP" test does not hit the OP
					// inside PREOP or SAFEOP. For example, "WRSAFEOP" yields only wS, and "WROP"
					// yields only wO.
					if (value.Contains("PREOP"))
					{
						Result |= EntryFlags.wP;
						value = value.Replace("PREOP", "");
					}
					
					if (value.Contains("SAFEOP"))
					{
						Result |= EntryFlags.wS;
						value = value.Replace("SAFEOP", "");
					}
					
					if (value.Contains("OP"))
					{
						Result |= EntryFlags.wO;
					}
				}
				
				// Read tokens use the same removal scheme with the read bits. A token cannot start
				// with both WR and RD, so at most one of the two blocks runs per token.
				if (value.StartsWith("RD"))
				{
					if (read)
						throw new Exception("Read access defined twice \"" + accessSyntax + "\"");
					
					read = true;
					
					// reset
					Result &= ~(EntryFlags.rP | EntryFlags.rS | EntryFlags.rO);
					
					if (value.Contains("PREOP"))
					{
						Result |= EntryFlags.rP;
						value = value.Replace("PREOP", "");
					}
					
					if (value.Contains("SAFEOP"))
					{
						Result |= EntryFlags.rS;
						value = value.Replace("SAFEOP", "");
					}
					
					if (value.Contains("OP"))
					{
						Result |= EntryFlags.rO;
					}
				}
			}
			return Result;
		}	
		#endregion
	}
}
