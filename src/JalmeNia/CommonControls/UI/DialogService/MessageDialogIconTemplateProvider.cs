/*
 * Maps a message dialog icon value to an icon control template fetched from shared resources,
 * resolving every template when the provider is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using JalmeNia.Wpf.Controls;

namespace JalmeNia.CommonControls.UI.DialogService
{ 
    public class MessageDialogIconTemplateProvider
    {
        /// <summary>
        /// Each instance runs these lookups in its field initializers; the as cast leaves a field
        /// null when the lookup result is not a ControlTemplate, and Get then returns that null.
        /// </summary>
        private ControlTemplate _noneTemplate = SharedResources.GetResource("Icon_Info") as ControlTemplate;
        private ControlTemplate _informationTemplate = SharedResources.GetResource("Icon_Info") as ControlTemplate;
        private ControlTemplate _successTemplate = SharedResources.GetResource("Icon_Success") as ControlTemplate;
        private ControlTemplate _warningTemplate = SharedResources.GetResource("Icon_Warning") as ControlTemplate;
        private ControlTemplate _errorTemplate = SharedResources.GetResource("Icon_Error") as ControlTemplate;
        private ControlTemplate _questionTemplate = SharedResources.GetResource("Icon_QuestionMark") as ControlTemplate;
        /// <summary>
        /// Exclamation reuses the Icon_Warning key, so it looks the same as Warning, just as the
        /// none template reuses Icon_Info.
        /// </summary>
        private ControlTemplate _exclamationTemplate = SharedResources.GetResource("Icon_Warning") as ControlTemplate;

        public ControlTemplate Get(MessageDialogIcon icon)
        {
            switch (icon)
            {
                case MessageDialogIcon.Success:
                    return _successTemplate;


                case MessageDialogIcon.Information:
                    return _informationTemplate;

                case MessageDialogIcon.Warning:
                    return _warningTemplate;

                case MessageDialogIcon.Error:
                    return _errorTemplate;

                case MessageDialogIcon.Question:
                    return _questionTemplate;

                case MessageDialogIcon.Exclamation:
                    return _exclamationTemplate;

                // Any value without its own case, including integers cast to the enum, falls back
                // to the Icon_Info template.
                default:
                    return _noneTemplate;
            }
        }



    }
}
