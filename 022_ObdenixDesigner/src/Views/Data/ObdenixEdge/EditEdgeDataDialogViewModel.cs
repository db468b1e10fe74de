/*
 * Backs the edge data dialog by tracking one list element, deciding whether its edge type can
 * still be picked by hand, and starting or stopping a live preview through the dialog's
 * ElementInfoHelper. Any property change on the element recalculates the edge type and resets the
 * preview table. The _ignoreInnerElementChanged flag suppresses that reaction while the view model
 * itself works on the element: toggling the listener, rebuilding the preview or saving. For
 * EdgeAdc elements, starting the listener first fetches each real device's cloud signing
 * certificate and asks the user before trusting a new or unverifiable one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.PreviewHelpers;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;

namespace Obdenix.Designer.Views.Data.ObdenixEdge
{
    /// <summary>
    ///     EditDataDialogViewModel
    /// </summary>
    internal class EditEdgeDataDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// While true, OnInnerElementPropertyChanged returns at once; each setter pairs it with a
        /// reset in a finally block so an exception cannot leave change tracking switched off.
        /// </summary>
        private bool _ignoreInnerElementChanged;
        private bool _edgeTypeComboBoxEnabled;
        private EdgeListElementInfo _innerElement;
        private readonly EditEdgeDataDialog _dataDialog;

        public bool EdgeTypeComboBoxEnabled
        {
            get
            {
                return _edgeTypeComboBoxEnabled;
            }
            set
            {
                SetProperty(value, ref _edgeTypeComboBoxEnabled, nameof(EdgeTypeComboBoxEnabled));
            }
        }

        public EdgeListElementInfo InnerElement
        {
            get
            {
                return _innerElement;
            }
            set
            {
                // The old element is unsubscribed before the swap so that changes on an element no
                // longer shown cannot recalculate or reset this dialog.
                if (_innerElement != null)
                {
                    _innerElement.PropertyChanged -= OnInnerElementPropertyChanged;
                }

                SetProperty(value, ref _innerElement, nameof(InnerElement));

                if (_innerElement != null)
                {
                    _innerElement.PropertyChanged += OnInnerElementPropertyChanged;
                }

                // Runs on every assignment, including null, so the combo box state always matches
                // the current element.
                CalculateEdgeType();
            }
        }

        public EditEdgeDataDialogViewModel(EditEdgeDataDialog dialog)
        {
            _ignoreInnerElementChanged = false;

            _dataDialog = dialog;
        }

        /// <summary>
        /// Recalculates the type before resetting the preview, so the table is rebuilt for the type
        /// derived from the current device mapping.
        /// </summary>
        private void OnInnerElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_ignoreInnerElementChanged)
            {
                return;
            }

            CalculateEdgeType();

            CreatePreviewTable();
        }

        public async Task ToggleListenerAsync()
        {
            try
            {
                _ignoreInnerElementChanged = true;
                if (InnerElement.EdgeType == ObdenixEdgeType.Unknown)
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditEdgeDataDialogViewModel_EdgeTypeMustBeSpecifiedToLoadData"));
                }

                // Acts as a toggle: a running helper is only closed; otherwise data is loaded.
                if (_dataDialog.ElementInfoHelper.Running)
                {
                    _dataDialog.ElementInfoHelper.CloseConnections();
                }
                else
                {
                    if (InnerElement.EdgeType == ObdenixEdgeType.EdgeAdc)
                    {
                        Dictionary<string, X509Certificate2> dataCertificates = null;
                        // Filled inside the task and applied afterwards; Add throws if two
                        // mappings share one device EdgeId.
                        Dictionary<string, Tuple<X509Certificate2, byte[]>> loadedCertificates = new();
                        try
                        {
                            // load cached certificates
                            dataCertificates = AppdataHelper.LoadObdenixEdgeDataCertificates();

                            await TaskRunner.RunAsync(_dataDialog, ResourcesHelper.GetValue("EdgeEdgeDataDialogViewModel_CheckingDataSigningCertificates"),
                                async (progress, cancellationToken) =>
                            {
                                foreach (ObdenixEdgeMappingInfoObject deviceMapping in InnerElement.DevicesMapping)
                                {
                                    if (deviceMapping.Device == null)
                                    {
                                        // no custom device set, skipping
                                        continue;
                                    }

                                    // it's a device that was set as real, checking it's signing certificate
                                    if (deviceMapping.Device.Port != null)
                                    {
                                        // update cloud information
                                        await deviceMapping.Device.RetrieveCloudInfoAsync(cancellationToken).ConfigureAwait(true);

                                        // get current cloud data signing certificate
                                        (X509Certificate2 newCert, byte[] newCertSignature) = await EdgeHelper.GetEdgeDataSigningCertificateAsync(deviceMapping.Device, cancellationToken);

                                        // load this certificate
                                        loadedCertificates.Add(deviceMapping.Device.EdgeId,
                                            Tuple.Create<X509Certificate2, byte[]>(newCert, newCertSignature));

                                        // Runs only after the certificate was fetched, so a failed
                                        // fetch leaves this mapping's cloud information unchanged.
                                        deviceMapping.LoadCloudInformation();
                                    }
                                }
                            }).Handle(throwExceptions: true);

                            // save all loaded certificates and signatures to configuration file
                            foreach (KeyValuePair<string, Tuple<X509Certificate2, byte[]>> certificateKeyPair in loadedCertificates)
                            {
                                // Certificates are confirmed and saved after the task finishes,
                                // one per edge id, so any trust prompts come up one after another.
                                string edgeId = certificateKeyPair.Key;
                                X509Certificate2 newCert = certificateKeyPair.Value.Item1;
                                var newCertSignature = certificateKeyPair.Value.Item2;

                                UpdateEdgeDataSigningCertificate(dataCertificates, edgeId, newCert, newCertSignature);
                            }
                        }
                        finally
                        {
                            // Both dictionaries are disposed whether loading succeeds or fails,
                            // including certificates added to the cache during this run.
                            dataCertificates?.ForEach(p => p.Value.Dispose());
                            loadedCertificates?.ForEach(p => p.Value?.Item1?.Dispose());
                        }
                    }
                    // listener was off, turning it on
                    await TaskRunner.RunAsync(_dataDialog, ResourcesHelper.GetValue("_General_Connecting_"),
                        async (progress, cancellationToken) =>
                    {
                        // Reached when the listener was off; for EdgeAdc only after certificate
                        // checking completes without an exception.
                        await _dataDialog.ElementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                    }).Handle(throwExceptions: true);
                }
            }
            finally
            {
                _ignoreInnerElementChanged = false;
            }
        }

        /// <summary>
        /// Decides whether newCert becomes the stored certificate for edgeId and saves it. A null
        /// newCert changes nothing. No cached entry prompts the user; a differing entry is accepted
        /// silently when its update signature checks out against the cached certificate, otherwise
        /// the user is prompted. Declining any prompt returns without saving.
        /// </summary>
        private void UpdateEdgeDataSigningCertificate(Dictionary<string, X509Certificate2> edgeDataCertificates,
                                                      string edgeId, X509Certificate2 newCert, byte[] newCertSignature)
        {
            X509Certificate2 currentCert = (edgeDataCertificates.ContainsKey(edgeId) ? edgeDataCertificates[edgeId] : null);

            if (newCert == null)
            {
                return;
            }

            if (currentCert == null)
            {
                // received a new certificate, warning user
                if (MessageBoxHelper.Confirm(_dataDialog,
                                             ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ReceivedANewCertificateForCloudDataVerification") +
                                             ResourcesHelper.GetValue("ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_", newCert.Subject)))
                {
                    edgeDataCertificates.Add(edgeId, newCert);
                }
                else
                {
                    return;
                }
            }
            else if (!currentCert.Equals(newCert))
            {
                // new certificate received, check that it was signed by our private key
                if (EdgeHelper.CheckDataSigningCertificateUpdateSignature(newCert, currentCert, newCertSignature))
                {
                    // valid signature, updating certificate
                    edgeDataCertificates[edgeId] = newCert;
                }
                else
                {
                    // invalid or non-existent signature, warning user
                    if (MessageBoxHelper.Confirm(_dataDialog, ResourcesHelper.GetValue("ObdenixEdgeManageDialog_TheNewCloudSigningDataCertificateCouldNotBeVerified") +
                                                              ResourcesHelper.GetValue("ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_", newCert.Subject)))
                    {
                        edgeDataCertificates[edgeId] = newCert;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            AppdataHelper.SaveObdenixEdgeDataCertificate(newCert, edgeId);
        }

        /// <summary>
        /// Example: mappings with devices of type Unknown and EdgeAdc disable the combo box, yet
        /// EdgeType is taken from the first mapping that has a device, here Unknown.
        /// </summary>
        public void CalculateEdgeType()
        {
            // A null element, a null mapping list or mappings without any device leave the type
            // free to choose and do not touch EdgeType.
            if (InnerElement?.DevicesMapping == null || !InnerElement.DevicesMapping.Any(m => m.Device != null))
            {
                EdgeTypeComboBoxEnabled = true;
                return;
            }
            // The combo box stays enabled only while no mapped device reports a known type.
            if (!InnerElement.DevicesMapping.Any(m => m.Device != null && m.Device.EdgeType != ObdenixEdgeType.Unknown))
            {
                EdgeTypeComboBoxEnabled = true;
            }
            else
            {
                EdgeTypeComboBoxEnabled = false;
            }

            ObdenixEdgeMappingInfoObject device = InnerElement.DevicesMapping.FirstOrDefault(m => m.Device != null);
            InnerElement.EdgeType = device.Device.EdgeType;
        }

        /// <summary>
        /// Stops any live connection and replaces the preview with an empty table; does nothing
        /// when the dialog or its helper is absent.
        /// </summary>
        private void CreatePreviewTable()
        {
            ObdenixEdgeListElementInfoHelper helper = _dataDialog?.ElementInfoHelper;
            if (helper != null)
            {
                try
                {
                    // Keeps any element change raised while the table is rebuilt from calling back
                    // into OnInnerElementPropertyChanged.
                    _ignoreInnerElementChanged = true;
                    helper.CloseConnections();
                    helper.GetEmptyDataTable();
                }
                finally
                {
                    _ignoreInnerElementChanged = false;
                }
            }
        }

        /// <summary>
        /// Writes the helper's items back to the list element with change tracking suspended, so
        /// saving does not recalculate the type or clear the preview.
        /// </summary>
        public void SaveItemsToListElement()
        {
            try
            {
                _ignoreInnerElementChanged = true;
                _dataDialog.ElementInfoHelper.SaveItemsToListElement();
            }
            finally
            {
                _ignoreInnerElementChanged = false;
            }
        }
    }
}
