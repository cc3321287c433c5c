/*
 * Links a CompanyOnboarding to one TradeArea together with an OnboardingStatus, a date and a note
 * of up to 2000 characters. Unlike the other onboarding entries, new records get no defaults: Date
 * stays null and Status holds the enum's zero value until someone sets them.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.CRM;
using System;
using System.ComponentModel;

namespace ixvenia.Module.BusinessObjects.CRM
{
    [XafDisplayName("Gewerk")]
    [Persistent("CRM_CompanyTradeArea")]
    public class CompanyTradeArea : ixveniaBaseObject
    {
        CompanyOnboarding _CompanyOnboarding;
        /// <summary>
        /// Association end for CompanyTradeArea-CompanyOnboarding. It is hidden from views and
        /// posted to the view immediately when changed.
        /// </summary>
        [Browsable(false)]
        [ImmediatePostData]
        [Association("CompanyTradeArea-CompanyOnboarding")]
        public CompanyOnboarding CompanyOnboarding
        {
            get
            {
                return _CompanyOnboarding;
            }
            set
            {
                SetPropertyValue("CompanyOnboarding", ref _CompanyOnboarding, value);
            }
        }

        TradeArea _Trade;
        /// <summary>
        /// Not marked as required, so a record may be saved without a trade.
        /// </summary>
        [XafDisplayName("Gewerk")]
        public TradeArea Trade
        {
            get
            {
                return _Trade;
            }
            set
            {
                SetPropertyValue<TradeArea>("Trade", ref _Trade, value);
            }
        }

        DateTime? _Date;
        [XafDisplayName("Datum")]
        public DateTime? Date
        {
            get
            {
                return _Date;
            }
            set
            {
                SetPropertyValue<DateTime?>("Date", ref _Date, value);
            }

        }

        /// <summary>
        /// Uses SetPropertyValue, so status changes are tracked like any other persistent field.
        /// </summary>
        OnboardingStatus _Status;
        [XafDisplayName("Status")]
        public OnboardingStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                SetPropertyValue<OnboardingStatus>("Status", ref _Status, value);
            }

        }

        string _note;
        [Size(2000)]
        [XafDisplayName("Notiz")]
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetPropertyValue("Note", ref _note, value);
            }
        }

        public CompanyTradeArea(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();

        }
    }
}
