/*
 * Supplies the UI with product details such as edition, version and trial state, exported to MEF
 * as IProductData. Load takes one of two paths: for the client edition it builds a fixed record
 * locally, and otherwise it sends a request through the shared request manager, whose update event
 * is hooked in the constructor. Either path stores the record, sets IsLoaded, raises Loaded on the
 * UI thread and then registers this instance as the manager's ProductData. Every property except
 * IsLoaded reads the stored record, so it needs a completed load first.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading;

    using Priritix.Undelete.UI.Contracts;
    using Priritix.Undelete.UI.DataInterface;
    using Priritix.Undelete.UI.Framework;
    using Priritix.Undelete.UI.Properties;

    /// <summary>
    /// An implementation of IProductData
    /// </summary>
    [Export(typeof(IProductData))]
    public class ProductData : IProductData
    {
        /// <summary>
        /// Null until a load succeeds; both load paths replace it as a whole.
        /// </summary>
        private DataInterface.ProductData _productData;

        private readonly UndeleteManager _undeleteManager;
        private readonly RequestGetProductData _productRequestManager;

        private bool _isLoaded;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProductData()
        {
            _undeleteManager = UndeleteManager.GetInstance();
            _productRequestManager = _undeleteManager.RequestGetProductDataManager;
            // Subscribing here, before any Load call, means a response to the request sent in Load
            // cannot arrive unobserved.
            _productRequestManager.OnUpdatedData += ProductRequestManagerOnOnUpdatedData;
        }

        /// <summary>
        /// Called to load the product data
        /// </summary>
        /// <param name="isClientEdition">True if the edition is the client edition</param>
        public void Load(bool isClientEdition)
        {
            if (isClientEdition)
            {
                // The client edition is built from fixed arguments with no request, so this path
                // completes synchronously.
                _productData = new DataInterface.ProductData(false, false, global::Undelete.API.UndeleteEdition.Client, 0, "7", string.Empty);

                _isLoaded = true;
                Execute.OnUIThread(Loaded);

                // Registration with the manager happens only after Loaded has been raised,
                // matching the order in the response handler.
                _undeleteManager.ProductData = this;
            }
            else
            {
                // Returns before data exists, and the result arrives later through
                // ProductRequestManagerOnOnUpdatedData.
                _productRequestManager.PerformRequest(string.Empty);
            }
        }

        /// <summary>
        /// True if the edition is the client edition
        /// </summary>
        public bool IsClient
        {
            get { return _productData.UndeleteEdition == global::Undelete.API.UndeleteEdition.Client; }
        }

        /// <summary>
        /// True if the product data has been loaded
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        private void ProductRequestManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs args)
        {
            Execute.OnUIThread(()=>
            {
                // On a non-zero error code nothing is stored, IsLoaded stays false and Loaded is
                // never raised.
                if (args.ErrorCode == 0)
                {
                    // Holding the manager's lock while copying Output and setting the flag keeps
                    // the read and the flag change together against the manager's use of the same
                    // lock.
                    lock (_productRequestManager.Lock)
                    {
                        _productData = _productRequestManager.Output;
                        _isLoaded = true;
                        Execute.OnUIThread(Loaded);
                    }

                    _undeleteManager.ProductData = this;
                }
            });
        }

        /// <summary>
        /// could be expired or not
        /// </summary>
        public bool IsTrial
        {
            get { return _productData.IsTrial; }
        }

        public global::Undelete.API.UndeleteEdition UndeleteEdition
        {
            get { return _productData.UndeleteEdition; }
        }

        public string UndeleteEditionText
        {
            get
            {
                // Editions outside these four map to an empty string rather than throwing.
                switch (UndeleteEdition)
                {
                    case global::Undelete.API.UndeleteEdition.Home:
                        return Strings.Application_EditionName_Home;
                    case global::Undelete.API.UndeleteEdition.Professional:
                        return Strings.Application_EditionName_Professional;
                    case global::Undelete.API.UndeleteEdition.Server:
                        return Strings.Application_EditionName_Server;
                    case global::Undelete.API.UndeleteEdition.Client:
                        return Strings.Application_EditionName_Client;
                    default:
                        return string.Empty;    
                }
            }
        }

        public string Version
        {
            get { return _productData.Version; }
        }

        public string FullVersion
        {
            get { return _productData.FullVersion; }
        }

        /// <summary>
        /// In days... 30 means 30 days remaining
        /// </summary>
        public int TrialDaysRemaining
        {
            get { return _productData.TrialDaysRemaining; }
        }

        public bool HasExpired
        {
            get
            {
                return _productData.IsExpired;
            }
        }

        public event Action Loaded;
    }
}
