/*
 * Stand-in for the host CMS (not the real product): the forms of the site and their two ways of
 * being submitted, MVC (XFormActionHelper) and Web Forms (XFormControl), written from the pack's
 * calls alone.
 */
using System;
using System.Collections.Generic;

namespace EPiServer.XForms
{
    public class XForm
    {
        private static readonly List<XForm> _forms = new List<XForm>();

        public Guid Id { get; set; }
        public string FormName { get; set; }

        public static IEnumerable<XForm> GetForms() => _forms.ToArray();

        public void Save()
        {
            _forms.RemoveAll(form => form.Id == Id);
            _forms.Add(this);
        }
    }
}

namespace EPiServer.XForms.Util
{
    public class XFormData
    {
        public Guid FormId { get; set; }
    }

    public class XFormDataEventArgs : EventArgs
    {
        public XFormDataEventArgs(XFormData formData)
        {
            FormData = formData;
        }

        public XFormData FormData { get; }
    }

    /// <summary>Takes an MVC form post and tells the subscribers once its data is saved.</summary>
    public class XFormActionHelper
    {
        public static event EventHandler<XFormDataEventArgs> AfterSubmitPostedData;

        public void SubmitPostedData(XFormData formData) => AfterSubmitPostedData?.Invoke(this, new XFormDataEventArgs(formData));
    }
}

namespace EPiServer.XForms.WebControls
{
    public class SaveFormDataEventArgs : EventArgs { }

    /// <summary>The Web Forms control of a form: set up on a page, then submitted.</summary>
    public class XFormControl
    {
        public static event EventHandler ControlSetup;
        public event EventHandler<SaveFormDataEventArgs> AfterSubmitPostedData;

        public XForm FormDefinition { get; set; }

        public void SetupControl() => ControlSetup?.Invoke(this, EventArgs.Empty);

        public void SubmitPostedData() => AfterSubmitPostedData?.Invoke(this, new SaveFormDataEventArgs());
    }
}
