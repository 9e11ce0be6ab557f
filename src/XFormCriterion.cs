/*
 * Matches visitors by whether they have submitted one chosen form. A submission is found either as
 * a key in a "FormCookie" cookie or as a flag in the visitor's session. XFormModel holds the
 * editor's choices, and FormSelectionFactory fills the form picker. Subscribe hooks the Web Forms
 * submit event (attached per control through ControlSetup) and the MVC submit event. Both events
 * end in RememberSubmittedForm, which writes the session flag that CheckForPostedForm later reads
 * for IsMatch.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using EPiServer.DataAnnotations;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web.Mvc.VisitorGroups;
using EPiServer.XForms;
using EPiServer.XForms.WebControls;
using EPiServer.XForms.Util;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    public class XFormModel : CriteriaPackModelBase
    {
        [IgnoreAttribute]
        public override EPiServer.Data.Identity Id { get; set; }

		[Required]
        [DojoWidget(SelectionFactoryType = typeof(EnumSelectionFactory), LabelTranslationKey = "/visitorgroupscriteriapack/xformcriterion/submissionstatus", AdditionalOptions = "{ selectOnClick: true }")]
        public SubmissionStatus SubmissionStatus { get; set; }

		[Required]
        [DojoWidget(SelectionFactoryType = typeof(FormSelectionFactory), LabelTranslationKey = "/visitorgroupscriteriapack/xformcriterion/selectedxform", AdditionalOptions = "{ selectOnClick: true }")]
        public string SelectedXForm { get; set; }
    }

    public class FormSelectionFactory : ISelectionFactory
    {
        public System.Collections.Generic.IEnumerable<SelectListItem> GetSelectListItems(System.Type property)
        {
            // Forms whose names start with "__" are left out of the picker. Each item's value is
            // the form Id as a string, which is the same text the cookie and session checks
            // compare against.
            return XForm.GetForms().Where(xf => !xf.FormName.StartsWith("__")).Select(xf => new SelectListItem() { Text = xf.FormName, Value = xf.Id.ToString() });
        }
    }

    public enum SubmissionStatus
    {
        HasSubmitted,
        HasNotSubmitted
    }
	
    [VisitorGroupCriterion(Category = "Site Criteria",
        DisplayName = "Submitted Form",
        Description = "Criterion that checks if the visitor has submitted a specific xform in this session",
        LanguagePath = "/visitorgroupscriteriapack/xformcriterion")]
    public class XFormCriterion : SessionCriterionBase<XFormModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();
        public override string SessionKey {
            get {
                // The selected form id is appended to this prefix, so an id "abc" is stored under
                // "EPiXFormCriterion_abc".
                return "EPiXFormCriterion_";
            }
        }

        /// <summary>
        /// Left empty, so nothing is written when a session starts. The session flag appears only
        /// after a matching submission.
        /// </summary>
        public override void Handle_StartSession(object sender, CriterionEventArgs e)
        {
            //Do nothing
        }

        public override bool IsMatch(IPrincipal principal, HttpContextBase httpContext)
        {
            if (httpContext != null)
            {
                // Returns false when the chosen status disagrees with what CheckForPostedForm
                // finds. For example, HasNotSubmitted with a cookie key present gives false. Every
                // other case gives true.
                if (((Model.SubmissionStatus == SubmissionStatus.HasNotSubmitted && CheckForPostedForm(Model.SelectedXForm, httpContext.Request.Cookies, httpContext.Session))
                    || (Model.SubmissionStatus == SubmissionStatus.HasSubmitted && !CheckForPostedForm(Model.SelectedXForm, httpContext.Request.Cookies, httpContext.Session))))
                    return false;
                return true;
            }

            // With no HTTP context, even HasNotSubmitted does not match.
            return false;
        }

        protected virtual bool CheckForPostedForm(string formId, HttpCookieCollection cookieCollection, HttpSessionStateBase session)
        {
            // A null cookie collection returns here, before the session flag is ever consulted.
            if (cookieCollection == null)
                return false;

            _logger.Debug("Target Form definition: Name = {0}, Status = {1}", Model.SelectedXForm, Model.SubmissionStatus);
            var formsCookie = cookieCollection["FormCookie"];
            if (formsCookie != null)
            {
                _logger.Debug("Testing Form definition: {0}", formsCookie.Values);
                // Only the cookie's value keys are compared, ignoring case. The values stored
                // under those keys are not read.
                foreach (string key in formsCookie.Values.Keys)
                {
                    if (string.Equals(key, formId, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            // The session flag is the fallback when the cookie holds no matching key.
            if (session != null && session[SessionKey + formId] != null)
            {
                return true;
            }
            return false;
        }

        public override void Subscribe(ICriterionEvents criterionEvents)
        {
            // ControlSetup only hands over each control. The per-control submit handler is
            // attached inside XFormControl_ControlSetup, whereas MVC submissions arrive through
            // one static event.
            XFormControl.ControlSetup += XFormControl_ControlSetup;
            XFormActionHelper.AfterSubmitPostedData += XFormCriterionMVC_AfterSubmitPostedData;
        }

        public override void Unsubscribe(ICriterionEvents criterionEvents)
        {
            XFormControl.ControlSetup -= XFormControl_ControlSetup;
            XFormActionHelper.AfterSubmitPostedData -= XFormCriterionMVC_AfterSubmitPostedData;
        }

        #region Events

        private void XFormControl_ControlSetup(object sender, EventArgs e)
        {
            XFormControl control = (XFormControl)sender;
            // The handler is added again every time a control is set up.
            control.AfterSubmitPostedData += XFormCriterionWebForm_AfterSubmitPostedData;
        }

        //For MVC-forms
        private void XFormCriterionMVC_AfterSubmitPostedData(object sender, XFormDataEventArgs e)
        {
            RememberSubmittedForm(e.FormData.FormId.ToString());
        }

        //For Webforms
        private void XFormCriterionWebForm_AfterSubmitPostedData(object sender, SaveFormDataEventArgs e)
        {
            RememberSubmittedForm(((XFormControl)sender).FormDefinition.Id.ToString());
        }

        private void RememberSubmittedForm(string formDefinitionId)
        {
            // Without a current request or session there is nowhere to record the submission, so
            // it is dropped.
            if (HttpContext.Current == null || HttpContext.Current.Session == null)
                return;

            // Only the form this criterion is configured for is recorded, compared without regard
            // to case. The key is built from Model.SelectedXForm so that it matches the lookup in
            // CheckForPostedForm.
            if (string.Equals(formDefinitionId, Model.SelectedXForm, StringComparison.OrdinalIgnoreCase))
                HttpContext.Current.Session[SessionKey + Model.SelectedXForm] = true;
        }
        #endregion
    }
}
