/*
 * Shared base for the TFS adapters. Derived classes supply the field-name lists that decide which
 * fields are shown and written. They reuse the type mapping and the exception conversion defined
 * here, so that connection and library failures reach callers as a PublishingException.
 */
using System;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using FieldType = solreVan.Publishing.Contracts.Adapter.FieldType;

namespace solreVan.Publishing.Tfs {
    public abstract class BaseTfsServiceAdapter {

        /// <summary>
        /// Message that HandleException attaches to every TypeInitializationException it receives.
        /// </summary>
        protected const string TypeInitializationExceptionMsg = "The defect cannot be submitted to Team Foundation" +
                                                      " Server. Your computer may require Team Explorer or Visual" +
                                                      " Studio installed to submit the defect to Team" +
                                                      " Foundation Server.";

        /// <summary>
        /// Derived classes compare these names exactly against work item field names, using
        /// ordinal, case-sensitive matching.
        /// </summary>
        protected abstract string[] FieldsToExclude { get; }
        protected abstract string[] NonEditableFields { get; }
        protected abstract string[] FieldsToHide { get; }


        /// <summary>
        /// Matches on the lowercase enum name. For example, TreePath becomes "treepath" and yields
        /// NumberField, and any name not listed falls back to HyperLink.
        /// </summary>
        protected FieldType ConvertFieldType(global::Microsoft.TeamFoundation.WorkItemTracking.Client.FieldType type) {
            string strType = type.ToString().ToLower();

            switch(strType) {
                case "string":
                    return FieldType.TextField;
                case "integer":
                    return FieldType.NumberField;
                case "boolean":
                    return FieldType.CheckBox;
                case "datetime":
                    return FieldType.DateField;
                case "plaintext":
                    return FieldType.MultilineField;
                case "history":
                    return FieldType.MultilineField;
                case "double":
                    return FieldType.DecimalNumber;
                case "treepath":
                    return FieldType.NumberField;
                default:
                    return FieldType.HyperLink;
            }
        }

        /// <summary>
        /// For ordinary exceptions it returns a wrapper, so callers write throw
        /// HandleException(ex). It throws TypeInitializationException and PublishingException
        /// itself: the first is wrapped with the fixed message, and the second is rethrown as the
        /// same object.
        /// </summary>
        protected PublishingException HandleException(Exception ex) {
            if(ex is TypeInitializationException) {
                throw new PublishingException(TypeInitializationExceptionMsg, ex);
            }
            if(ex is PublishingException) {
                throw (PublishingException)ex;
            }
            // The original message is kept, and the original exception becomes the inner
            // exception.
            PublishingException publishingException = new PublishingException(ex.Message, ex);
            return publishingException;
        }

    }
}
