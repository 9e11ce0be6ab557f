/*
 * Holds the settings for the Event criterion: a start date and an end date picked with date
 * widgets, a recurrence chosen from the RepeatType enum, and an Identity. The properties simply
 * store values in backing fields. EventCriterion reads the start date for every recurrence and
 * reads the end date only when nothing repeats.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EPiServer.Data;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web.Mvc.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// "Event" model
    /// </summary>
    public class EventModel : CriteriaPackModelBase
    {
        /// <summary>
        /// Only the date part matters to EventCriterion; the time of day is ignored in every
        /// comparison.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        private RepeatType _repeatType;

        /// <summary>
        /// Gets or sets Identity
        /// </summary>
        public Identity Id { get; set; }

        /// <summary> Start time</summary>
        [Required]
        [DojoWidget(WidgetType = "dijit.form.DateTextBox")]
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
            }
        }

        /// <summary> End time</summary>
        [Required]
        [DojoWidget(WidgetType = "dijit.form.DateTextBox")]
        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
            }
        }

        /// <summary> Repeater type</summary>
        [Required]
        [DojoWidget(SelectionFactoryType = typeof(EnumSelectionFactory), AdditionalOptions = "{ selectOnClick: true }")]
        public RepeatType RepeatType {
            get { return _repeatType; }
            set
            {
                _repeatType = value;
            }
        }
    }
}
