/*
 * Persistent XPO record of a script that has been run. The manager looks up a record by UpdateID
 * before running a script and skips any script that already has one, so the table decides what
 * runs next time.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace QuareRix.UpdateScripts.Module.BusinessObjects
{
    public class UpdateScriptResult : BaseObject
    {
        public UpdateScriptResult(DevExpress.Xpo.Session session) : base(session) { }
        private string _UpdateID;
        /// <summary>
        /// The manager's BinaryOperator lookup matches this property by the string "UpdateID", so
        /// renaming it breaks the skip check.
        /// </summary>
        public string UpdateID
        {
            get => _UpdateID;
            set => SetPropertyValue(ref _UpdateID, value);
        }
        private string _UpdateDescription;
        [DevExpress.Xpo.Size(1024)]
        public string UpdateDescription
        {
            get => _UpdateDescription;
            set => SetPropertyValue(ref _UpdateDescription, value);
        }
        private DateTime _CreatedDate;
        public DateTime CreatedDate
        {
            get => _CreatedDate;
            set => SetPropertyValue(ref _CreatedDate, value);
        }
        private DateTime _RunOn;
        public DateTime RunOn
        {
            get => _RunOn;
            set => SetPropertyValue(ref _RunOn, value);
        }
        private string _Result;
        /// <summary>
        /// Holds either the text Run returned or the nested exception text, so a failed script is
        /// still recorded and is not retried.
        /// </summary>
        [DevExpress.Xpo.Size(DevExpress.Xpo.SizeAttribute.Unlimited)]
        public string Result
        {
            get => _Result;
            set => SetPropertyValue(ref _Result, value);
        }
    }
}
