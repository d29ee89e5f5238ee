/*
 * Shows a packaged XPS document from the application's content in a document viewer, opening it on
 * load and releasing it on unload.
 */
using System.IO;

using System.IO.Packaging;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Xps.Packaging;



namespace Views
{
    public sealed partial class XpsViewerWindow 
    {
        Package package;

        XpsDocument xpsDocument;



        public XpsViewerWindow()

        {

            InitializeComponent();

        }



        void OnLoaded(object sender, RoutedEventArgs e)

        {

            var resource = Application.GetContentStream(new System.Uri(StringTable.ale(-1919773489), System.UriKind.Relative));

            package = Package.Open(resource.Stream);

            // The document is opened by this same URI, so registration must come first; since
            // AddPackage rejects a URI already stored, a second Loaded needs an Unloaded before
            // it.
            PackageStore.AddPackage(new System.Uri(StringTable.ale(-1919773449)), package);

            xpsDocument = new XpsDocument(package, CompressionOption.Normal, StringTable.ale(-1919773449));

            Viewer.Document = xpsDocument.GetFixedDocumentSequence();

        }



        void OnUnloaded(object sender, RoutedEventArgs e)

        {

            // Teardown reverses setup: close the document, unregister the URI, then close the
            // package.
            xpsDocument.Close();

            PackageStore.RemovePackage(new System.Uri(StringTable.ale(-1919773449)));

            package.Close();

        }

    }

}
