using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Late-bound access to an Outlook appointment or meeting item (OutlookProcessingLogic.WrapItem);
    /// mails get ComMailItemWrapper.
    /// </summary>
    internal class ComItemWrapper : IComItemWrapper
    {
        /// <summary>
        /// OlMeetingStatus.olMeeting: an appointment the user organizes as a meeting.
        /// </summary>
        private const int OlMeeting = 1;

        private readonly bool isAppointment;

        internal ComItemWrapper(object item, bool isAppointment)
        {
            Item = item;
            this.isAppointment = isAppointment;
        }

        /// <summary>
        /// The wrapped Outlook item.
        /// </summary>
        internal object Item { get; }

        /// <summary>
        /// An appointment is never sent itself; its meeting requests are.
        /// </summary>
        public bool IsSent
        {
            get { return !isAppointment && Convert.ToBoolean(OutlookProcessingLogic.GetComProperty(Item, "Sent")); }
        }

        /// <summary>
        /// Whether the add-in's commands apply: to an unsent item, and of appointments only to
        /// meetings the user organizes.
        /// </summary>
        public bool Available
        {
            get
            {
                if (isAppointment)
                {
                    return Convert.ToInt32(OutlookProcessingLogic.GetComProperty(Item, "MeetingStatus")) == OlMeeting;
                }

                return !IsSent;
            }
        }

        public string Body
        {
            get { return OutlookProcessingLogic.GetComProperty(Item, "Body") as string; }
            set { OutlookProcessingLogic.SetComProperty(Item, "Body", value); }
        }

        public string Subject
        {
            get { return OutlookProcessingLogic.GetComProperty(Item, "Subject") as string; }
            set { OutlookProcessingLogic.SetComProperty(Item, "Subject", value); }
        }

        public Outlook.Attachments Attachments
        {
            get { return (Outlook.Attachments)OutlookProcessingLogic.GetComProperty(Item, "Attachments"); }
        }

        public void SaveAs(string path, Outlook.OlSaveAsType type)
        {
            OutlookProcessingLogic.InvokeComMethod(Item, "SaveAs", path, type);
        }

        public void Save()
        {
            OutlookProcessingLogic.InvokeComMethod(Item, "Save");
        }

        public void Send()
        {
            OutlookProcessingLogic.InvokeComMethod(Item, "Send");
        }

        public void Release()
        {
            OutlookProcessingLogic.ReleaseComObject(Item);
        }

        /// <summary>
        /// A meeting item's appointment; null for an appointment.
        /// </summary>
        public virtual IComItemWrapper GetAssociatedItem()
        {
            if (isAppointment)
            {
                return null;
            }

            return OutlookProcessingLogic.WrapItem(OutlookProcessingLogic.InvokeComMethod(Item, "GetAssociatedAppointment", false));
        }
    }
}
