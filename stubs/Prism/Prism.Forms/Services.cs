// Stand-in for Prism (Prism.Forms, Prism.Services): alerts shown through Xamarin.Forms Page.DisplayAlert on the page in front.
using System;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        private readonly Application _application;

        /// <summary>
        /// Takes the Application itself; Prism's own PageDialogService is built from an
        /// IApplicationProvider.
        /// </summary>
        public PageDialogService(Application application)
        {
            _application = application;
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => FrontPage().DisplayAlert(title, message, acceptButton, cancelButton);

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => FrontPage().DisplayAlert(title, message, cancelButton);

        /// <summary>The top popup, else the visible page.</summary>
        private Page FrontPage()
            => PageTree.Visible(_application) ?? throw new InvalidOperationException("There is no page to show an alert on.");
    }
}
