/*
 * Maps internal error codes to localized text and sorts them into fatal errors and warnings, using
 * attributes on the InternalErrorCode values. A ResourceKeyAttribute names a public static
 * property of Resources that holds the message. WarningAttribute marks a code as a warning and
 * says whether the user sees it.
 */
using Core;
using Interfaces;
using Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tools;
using Resources = Localization.Languages.Resources;

namespace SetupTSE
{
    public class ErrorCodesHandler : IErrorCodesHandler
    {
        /// <summary>
        /// Falls back to ERROR_GENERIC when the code has no ResourceKeyAttribute, the named
        /// property does not exist, or its value is not a string.
        /// </summary>
        private string GetMessage(InternalErrorCode code)
        {
            var message = Resources.ERROR_GENERIC;

            var attr = code.GetAttribute<ResourceKeyAttribute>();
            if (attr.IsNotNull())
            {
                var resKey = attr.ResourceKey;

                var propInfo = typeof(Resources).GetProperty(
                    resKey, BindingFlags.Static | BindingFlags.Public);
                if (propInfo.IsNotNull())
                {
                    message = propInfo.GetValue(null, null) as string ?? message;
                }
            }

            return message;
        }

        private string GetMessage(SetupException exception)
        {
            return GetMessage(exception.InternalErrorCode);
        }

        public IEnumerable<InternalErrorCode> GetFatalErrors(
            IEnumerable<InternalErrorCode> errors)
        {
            // Drops codes that carry WarningAttribute, keeps duplicate fatal codes, and returns a
            // materialized list.
            var warnings = errors.Where(x => x.HasAttribute<WarningAttribute>());
            return errors.Where(code => !warnings.Contains(code)).ToList();
        }

        public IEnumerable<string> GetFilteredWarningsDataTemplates(
            IEnumerable<InternalErrorCode> warnings)
        {
            return GetWarningCodesForUser(warnings)
                .Select(x => x.GetAttribute<WarningAttribute>().ResourceKey)
                .ToList();
        }

        public string GetUserFriendlyMessage(Exception exception)
        {
            // Any exception that is not a SetupException, including null, yields the generic
            // message.
            var se = exception as SetupException;
            return se == null ? Resources.ERROR_GENERIC : GetMessage(se);
        }

        public string GetUserFriendlyMessage(InternalErrorCode code)
        {
            return GetMessage(code);
        }

        public IEnumerable<InternalErrorCode> GetWarningCodesForUser(
            IEnumerable<InternalErrorCode> errors)
        {
            // Lazy: the filter runs only when the caller enumerates the result.
            return errors.Where(code => code.HasAttribute<WarningAttribute>()
                && code.GetAttribute<WarningAttribute>().HasUserMessage);
        }
    }
}
