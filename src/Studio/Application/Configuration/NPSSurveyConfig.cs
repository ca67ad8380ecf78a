/*
 * Holds survey invitation settings and decides, on each read of the two Is... properties, whether
 * to show a banner or an exit dialog. The constructor parses a local comma-separated record in the
 * format ToString writes, then fetches "/NPS_Config.txt"; non-empty remote text replaces every
 * setting except LastSurveyingDateTime, which only the local record and UpdateSurveyingDateTime
 * set. Each check draws a fresh random number, so two reads in a row can disagree.
 */
using System;

namespace Studio.Application.Configuration
{
	// 
	// No parse error will occur.
	// 
	public class NPSSurveyConfig
	{
		public int HoldingBackTimeInDays { get; set; } // If negative, skip survey.
		public int InvitationRateBanner { get; set; }  // If negative, skip survey.
		public int InvitationRateDialog { get; set; }  // If negative, skip survey.
		public int UsageTimeDialog { get; set; }       // If negative, skip survey.
		public string URLLogIn { get; set; }
		public string URLLogOut { get; set; }


		public DateTime LastSurveyingDateTime { get; set; } // If too short since LastSurveyingDateTime, don't Show Necessary Codes.
		

		//
		// Initial
		//

		public NPSSurveyConfig(string contents) : this(contents, Services.DataManagement.NetworkFileService.Instance)
		{
		}

		public NPSSurveyConfig(string contents, Services.DataManagement.INetworkFileService networkFileService)
		{
			// Runs first so the stored last-survey time is loaded; the remote parse after it
			// overrides the rates and URLs.
			ParseConfig(contents);

			string remoteConfigContents = networkFileService.GetStringFromServer("/NPS_Config.txt");
			if (!string.IsNullOrEmpty(remoteConfigContents))
				ParseConfigRemote(remoteConfigContents);
		}

		//
		// Is Show Necessary Code
		//

		public bool IsShowInvitationBanner
		{
			get
			{
				if (HoldingBackTimeInDays < 0)
					return false;
				// Days counts whole days, truncated: a survey 2.9 days ago with
				// HoldingBackTimeInDays 3 gives 2, so nothing shows.
				if ((DateTime.Now - LastSurveyingDateTime).Days < HoldingBackTimeInDays)
					return false;

				if (InvitationRateBanner < 0)
					return false;

				// Range(0, 100) yields 0 to 99; with InvitationRateBanner 30, rolls 0 through 30
				// pass, which is 31 of the 100 values.
				int rnd = UnityEngine.Random.Range(0, 100);
				if (rnd > InvitationRateBanner)
					return false;

				return true;
			}
		}

		public bool IsShowInvitationDialog
		{
			get
			{
				if (HoldingBackTimeInDays < 0)
					return false;
				if ((DateTime.Now - LastSurveyingDateTime).Days < HoldingBackTimeInDays)
					return false;

				if (InvitationRateDialog < 0)
					return false;
				
				// realtimeSinceStartup is in seconds, so 600 s is 10 minutes; with UsageTimeDialog
				// 10 the dialog waits until then, and zero or a negative value skips this check.
				if (UsageTimeDialog > 0 && UnityEngine.Time.realtimeSinceStartup / 60.0f < UsageTimeDialog)
					return false;
				
				int rnd = UnityEngine.Random.Range(0, 100);
				if (rnd > InvitationRateDialog)
					return false;

				return true;
			}
		}

		//
		// Related to Configuration File
		//

		public void UpdateSurveyingDateTime()
		{
			LastSurveyingDateTime = DateTime.Now;
		}

		void ParseConfig(string contents)
		{
			string[] configs = contents.Split( ',' );
			// Fewer than seven fields, including empty contents, disables every invitation through
			// the else branch.
			if( configs.Length > 6 )
			{
				// A field that fails to parse stops the rest: earlier fields keep their new values
				// and later ones keep their defaults.
				try
				{
					HoldingBackTimeInDays = Int32.Parse(configs[0]);
					InvitationRateBanner = Int32.Parse(configs[1]);
					InvitationRateDialog = Int32.Parse(configs[2]);
					UsageTimeDialog = Int32.Parse(configs[3]);
					URLLogIn = configs[4];
					URLLogOut = configs[5];
				
					LastSurveyingDateTime = new DateTime(Int64.Parse(configs[6]));
				}
				catch
				{
				}
			}
			else
			{
				HoldingBackTimeInDays = -1;
				InvitationRateBanner = -1;
				InvitationRateDialog = -1;
				UsageTimeDialog = -1;
				URLLogIn = "";
				URLLogOut = "";
				
				LastSurveyingDateTime = new DateTime(DateTime.MinValue.Ticks);
			}
		}
		void ParseConfigRemote(string contents)
		{
			// Reset first, so any key missing from the remote text leaves its invitation disabled
			// or its URL empty.
			HoldingBackTimeInDays = -1;
			InvitationRateBanner = -1;
			InvitationRateDialog = -1;
			UsageTimeDialog = -1;
			URLLogIn = "";
			URLLogOut = "";

			try
			{
				string[] lines = contents.Split( '\n' );
				foreach( string line in lines )
				{
					// The line is lowercased before matching, so keys match in any case, while the
					// URLs are taken from the line with its original case.
					string t = line.Trim();
					string l = t.ToLower();

					// Substring with the key's length works because ToLower keeps the length of
					// these ASCII keys; "invitationrate_banner(%): 30" gives 30, as Int32.Parse
					// allows surrounding spaces.
					if( l.StartsWith( "HoldingBackTime(days):".ToLower() ) )
						HoldingBackTimeInDays = Int32.Parse( l.Substring( "HoldingBackTime(days):".Length ) );
					else if( l.StartsWith( "InvitationRate_Banner(%):".ToLower() ) )
						InvitationRateBanner = Int32.Parse( l.Substring( "InvitationRate_Banner(%):".Length ) );
					else if( l.StartsWith( "InvitationRate_OnExit(%):".ToLower() ) )
						InvitationRateDialog = Int32.Parse( l.Substring( "InvitationRate_OnExit(%):".Length ) );
					else if( l.StartsWith( "UsageTime_OnExit(min.):".ToLower() ) )
						UsageTimeDialog = Int32.Parse( l.Substring( "UsageTime_OnExit(min.):".Length ) );
					else if( l.StartsWith( "url_loggedin:".ToLower() ) )
						URLLogIn = t.Substring( "url_loggedin:".Length ).Trim();
					else if( l.StartsWith( "url_loggedoff:".ToLower() ) )
						URLLogOut = t.Substring( "url_loggedoff:".Length ).Trim();
				}
			}
			catch
			{
			}
		}

		public override string ToString()
		{
			// Writes the seven fields in the order ParseConfig reads them, with the last survey
			// time as ticks.
			return HoldingBackTimeInDays.ToString() + "," +
				InvitationRateBanner.ToString() + "," +
				InvitationRateDialog.ToString() + "," +
				UsageTimeDialog.ToString() + "," +
				URLLogIn + "," +
				URLLogOut + "," +
				LastSurveyingDateTime.Ticks.ToString();
		}
	}
}
