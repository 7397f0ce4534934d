// Design-time certificate picker behind CertificateUITypeEditor (missing from the tree; a WinForms dialog, not rebuilt
// as the vendor's store browser): a plain form that loads a certificate file (DER/PEM/PFX) into a Certificate.
namespace nsoftware.InShip {
  using System;
  using System.Windows.Forms;

  internal sealed class CertificateSelectorForm : Form {
    private TextBox path = new TextBox();
    private Certificate cert;

    public CertificateSelectorForm(Certificate current) {
      cert = current;
      Text = "Select certificate file";
      path.Dock = DockStyle.Top;
      Button ok = new Button(); ok.Text = "OK"; ok.Dock = DockStyle.Bottom; ok.DialogResult = DialogResult.OK;
      Controls.Add(path); Controls.Add(ok);
      AcceptButton = ok;
      FormClosing += delegate {
        if (DialogResult == DialogResult.OK && System.IO.File.Exists(path.Text))
          cert = new Certificate(System.IO.File.ReadAllBytes(path.Text));
      };
    }

    public Certificate Cert { get { return cert; } }
  }
}
