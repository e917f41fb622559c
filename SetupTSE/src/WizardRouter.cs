/*
 * Routes the setup wizard between its steps. Step view models are resolved from the application's
 * Autofac scope and handed to the switchToView callback, which decides what is shown. After a
 * setup run, AfterSetup awaits the setup task and picks the finish, warnings or failure step from
 * its result. Internal error codes and exceptions are turned into user-facing strings through the
 * error codes handler. The close action is exposed through Close and also passed to the failure
 * step, so that step can end the wizard.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Interfaces;
using Interfaces.Core;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using ViewModels.SetupSteps;
using Tools;

namespace SetupTSE
{
    public class WizardRouter : IWizardRouter
    {
        /// <summary>
        /// Taken from the running App rather than injected, so App.Scope must already be set when a
        /// router is constructed.
        /// </summary>
        private readonly ILifetimeScope _autofacScope;
        private readonly Action _closeAction;
        private readonly IErrorCodesHandler _errorCodesHandler;
        private readonly Action<ISetupStepViewModel> _switchToView;

        public WizardRouter(
            IErrorCodesHandler errorCodesHandler,
            Action<ISetupStepViewModel> switchToView,
            Action closeAction)
        {
            _switchToView = switchToView;
            _closeAction = closeAction;
            _errorCodesHandler = errorCodesHandler;
            _autofacScope = ((App)Application.Current).Scope;
        }

        /// <summary>
        /// Each step property resolves from the scope on every read; whether the same instance
        /// comes back depends on how the type is registered.
        /// </summary>
        public ISetupStepViewModel DriverSetupWarningNoteViewModel =>
            _autofacScope.Resolve<DriverSetupWarningNoteViewModel>();

        public ISetupStepViewModel FinishViewModel => _autofacScope.Resolve<FinishSetupViewModel>();

        public ISetupStepViewModel FinishWithoutRestartViewModel =>
            _autofacScope.Resolve<FinishWithoutRestartSetupViewModel>();

        public ISetupStepViewModel LicenseStepViewModel => _autofacScope.Resolve<LicenseStepViewModel>();

        public ISetupStepViewModel ProgressViewModel => _autofacScope.Resolve<SetupProgressViewModel>();

        public ISetupStepViewModel RestartFailedViewModel =>
            _autofacScope.Resolve<RestartFailedViewModel>();

        public ISetupStepViewModel WelcomeViewModel => _autofacScope.Resolve<WelcomeStepViewModel>();

        /// <summary>
        /// Produces one message per code, in input order; an empty sequence gives an empty list.
        /// </summary>
        private IEnumerable<string> GetErrorMessages(IEnumerable<InternalErrorCode> errors)
        {
            var result = new List<string>();
            foreach (InternalErrorCode errorCode in errors)
                result.Add(_errorCodesHandler.GetUserFriendlyMessage(errorCode));

            return result;
        }

        private IEnumerable<string> GetErrorMessages(Exception exception)
        {
            var result = new List<string>();

            // Only one level of AggregateException is unpacked: two inner exceptions give two
            // messages, and an inner aggregate is passed to the handler whole.
            if (exception is AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                    result.Add(_errorCodesHandler.GetUserFriendlyMessage(innerException));
            }
            else
            {
                result.Add(_errorCodesHandler.GetUserFriendlyMessage(exception));
            }

            return result;
        }

        private void MoveToErrorStep(IEnumerable<InternalErrorCode> codes)
        {
            IEnumerable<string> messages = GetErrorMessages(codes);
            MoveToErrorStep(messages);
        }

        private void MoveToErrorStep(IEnumerable<string> messages)
        {
            // Messages and the close action are supplied as typed parameters, so the failure view
            // model gets them from the caller instead of from the container.
            var viewModel = _autofacScope.Resolve<SetupFailedViewModel>(
                new TypedParameter(typeof(IEnumerable<string>), messages),
                new TypedParameter(typeof(Action), _closeAction));
            _switchToView.Invoke(viewModel);
        }

        private void MoveToWarning(bool needReboot, IEnumerable<InternalErrorCode> warnings)
        {
            // The reboot flag travels with the warnings, so the warnings step still knows whether
            // a restart is due.
            SetupWarningsViewModel viewModel = _autofacScope.Resolve<SetupWarningsViewModel>(
                new TypedParameter(typeof(bool), needReboot),
                new TypedParameter(typeof(IEnumerable<InternalErrorCode>), warnings));
            MoveToStep(viewModel);
        }

        public async Task AfterSetup(Task<ISetupResult> setupTask)
        {
            try
            {
                // Awaiting rethrows the task's exception unwrapped (the first one if there are
                // several), so a faulted setup task lands in the catch below.
                ISetupResult result = await setupTask;

                if (result.IsSuccessful)
                {
                    // Only codes the handler marks as user warnings count. Success with NeedReboot
                    // true and no such warnings leads to FinishViewModel; the same result with one
                    // warning leads to the warnings step with needReboot true.
                    IEnumerable<InternalErrorCode> warnings = _errorCodesHandler.GetWarningCodesForUser(result.Errors);

                    if (warnings.IsEmpty())
                    {
                        if (result.NeedReboot)
                            MoveToStep(FinishViewModel);
                        else
                            MoveToStep(FinishWithoutRestartViewModel);
                    }
                    else
                    {
                        MoveToWarning(result.NeedReboot, warnings);
                    }
                }
                else
                {
                    // On failure, only the codes the handler classifies as fatal are turned into
                    // messages.
                    IEnumerable<InternalErrorCode> fatalErrors = _errorCodesHandler.GetFatalErrors(result.Errors);

                    MoveToErrorStep(fatalErrors);
                }
            }
            catch (Exception ex)
            {
                MoveToErrorStep(ex);
            }
        }

        /// <summary>
        /// For callers that pick the finish step themselves: on success it goes to finishView
        /// regardless of warnings or the reboot flag, and failures are handled as in the other
        /// overload.
        /// </summary>
        public async Task AfterSetup(Task<ISetupResult> setupTask, ISetupStepViewModel finishView)
        {
            try
            {
                ISetupResult result = await setupTask;

                if (result.IsSuccessful)
                {
                    MoveToStep(finishView);
                }
                else
                {
                    IEnumerable<InternalErrorCode> fatalErrors = _errorCodesHandler.GetFatalErrors(result.Errors);

                    MoveToErrorStep(fatalErrors);
                }
            }
            catch (Exception ex)
            {
                MoveToErrorStep(ex);
            }
        }

        public void Close()
        {
            _closeAction.Invoke();
        }

        /// <summary>
        /// Public entry for errors raised outside a setup run, such as the platform and OS checks
        /// made when the wizard opens.
        /// </summary>
        public void MoveToErrorStep(Exception exception)
        {
            IEnumerable<string> messages = GetErrorMessages(exception);
            MoveToErrorStep(messages);
        }

        /// <summary>
        /// Switching is fully delegated to the callback given at construction; the router keeps no
        /// record of the current step.
        /// </summary>
        public void MoveToStep(ISetupStepViewModel step)
        {
            _switchToView.Invoke(step);
        }
    }
}
