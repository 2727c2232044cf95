/*
 * Holds the state of one scraping session: its search inputs, paging and scroll position, run
 * flags, settings, collected targets, leads and logs, and insert, update and ignore counters. A
 * session is built with a code, name and settings; SetData later swaps in new result and log
 * lists, and UpdateEntity stamps who changed it from a host form.
 */
using System;
using System.Collections.Generic;

namespace Obsalin
{
    /// <summary>
    /// Class App Session
    /// </summary>
    public class AppSession
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string LastProcess { get; set; }
        public string SearchKeyword { get; set; }
        public string Category { get; set; }

        public int TargetLimit { get; set; }
        public bool IsDebug { get; set; }
        public bool IsLoadImage { get; set; }
        public int Page { get; set; }
        public int ScrollKe { get; set; }
        public bool IsProcessing { get; set; }
        public bool IsStopScroll { get; set; }
        public AppSettings Cfg { get; set; }
        public List<LeadTarget> Targets { get; set; }
        public List<Lead> Results { get; set; }
        public List<Log> Logs { get; set; }
        public List<string> ListIds { get; set; }
        public List<string> ListIdsStr { get; set; }
        public int JmlInsert { get; set; }
        public int JmlUpdate { get; set; }
        public int JmlIgnored { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// The properties from here on are not set by the constructor, so strings start as null
        /// (except ListName, which starts empty), flags as false, numbers as 0 and UpdatedDate as
        /// DateTime.MinValue.
        /// </summary>
        public string Id { get; set; }
        public int ToolId { get; set; }
        public string ListName { get; set; } = "";
        public string Method { get; set; }
        public string MethodNext { get; set; }
        public bool IsCompleted { get; set; }
        public string Url { get; set; }
        public int Process { get; set; }
        public string DriverName { get; set; }
        public string DriverVersion { get; set; }
        public string DebugTitle { get; set; }
        public string DebugMessage { get; set; }
        public string Subject { get; set; }
        public string SubjectNext { get; set; }
        public string SubjectTitle { get; set; }
        public string SubjectimgLinks { get; set; }
        public string SubjectNote1 { get; set; }
        public string SubjectNote2 { get; set; }
        public string SubjectNote3 { get; set; }
        public string SubjectTmpData { get; set; }
        public string ListData { get; set; }
        public string Result { get; set; }
        public string CategoryId { get; set; }
        public string UpdatedByName { get; set; }
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Chains to the main constructor with empty code and name and a fresh AppSettings, so Cfg
        /// and every list are non-null even here.
        /// </summary>
        public AppSession() : this("", "", new AppSettings()) { }

        public AppSession(string code, string name, AppSettings cfg)
        {
            Code = code;
            Name = name;
            LastProcess = "";
            SearchKeyword = "";
            Category = "";
            // Paging and scroll counting start at 1, not 0, and a new session collects at most 10
            // targets unless changed.
            TargetLimit = 10;
            IsDebug = false;
            IsLoadImage = false;
            Page = 1;
            ScrollKe = 1;
            IsProcessing = false;
            IsStopScroll = false;
            Cfg = cfg;
            Targets = new List<LeadTarget>();
            Results = new List<Lead>();
            Logs = new List<Log>();
            ListIds = new List<string>();
            ListIdsStr = new List<string>();
            JmlInsert = 0;
            JmlUpdate = 0;
            JmlIgnored = 0;
            // LastUpdate is kept in UTC, while UpdateEntity writes UpdatedDate in local time.
            LastUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Stamps who changed the session and when, from the host's menu form and its signed-in account.
        /// </summary>
        public void UpdateEntity(dynamic frmMenu)
        {
            // frmMenu is dynamic, so Account.Name is resolved at run time; a form without that
            // member throws here rather than failing to compile.
            UpdatedByName = frmMenu.Account.Name;
            UpdatedDate = DateTime.Now;
        }

        public void SetData(List<Lead> results, List<Log> logs)
        {
            // The caller's lists are stored by reference, so later changes to them show up in the
            // session.
            Results = results;
            Logs = logs;
            LastUpdate = DateTime.UtcNow;
        }

    }
}
