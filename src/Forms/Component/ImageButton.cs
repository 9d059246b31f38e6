/*
 * A panel that acts as a button built from two stacked pictures: the base image, and a mask image
 * derived from it through CreateMask that is shown while the pointer is over the button. Because
 * the pictures cover the panel, their Click events are forwarded to the panel's own OnClick so
 * subscribers of Click on the button still get them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Alvefen.MferViewer.Common;

namespace Alvefen.MferViewer.Forms.Component {
  /// <summary>
  /// 画像を挟んだボタン
  /// エフェクト無しの画像を常に確保
  /// </summary>
  class ImageButton : Panel {
    PictureBox _base;
    PictureBox _mask;


    protected Image _img_base;
    [Description("基準のイメージ")]
    public Image BaselineImage {
      get { return _img_base; }
      // Setting null clears both pictures; otherwise the mask is rebuilt from the new image each
      // time.
      set {
        _img_base = value;
        _base.Image = _img_base;

        _img_mask = _img_base == null ? null : _img_base.CreateMask();
        _mask.Image = _img_mask;
      }
    }

    Image _img_mask;

    public ImageButton() {
      Init();
    }

    /// <summary>
    /// 子のPictureBoxからイベントをとるのでここで実装
    /// </summary>
    void SetEvent() {

      // The mask sits in front of the base once visible, so hovering is caught on the base and
      // leaving is caught on the mask.
      EventHandler enter = (s, e) =>  _mask.Visible = true;
      EventHandler leave = (s, e) => { _mask.Visible = false; BackColor = Color.LightGray; };
      _base.MouseHover += enter;
      _mask.MouseLeave += leave;

      _base.Click += (s, e) => OnClick(e);
      _mask.Click += (s, e) => OnClick(e);
    }

    void Init() {
      SuspendLayout();

      _base = new PictureBox();
      _base.Parent = this;
      _base.Anchor = AnchorStyles.Left;
      _base.Dock = DockStyle.Fill;

      _mask = new PictureBox();
      _mask.Parent = this;
      _mask.Anchor = AnchorStyles.Left;
      _mask.Dock = DockStyle.Fill;
      _mask.Visible = false;
      _mask.BringToFront();

      // Both pictures are docked Fill, so the 5 px padding leaves a gray border around the image.
      Padding = new Padding(5);
      BackColor = Color.LightGray;

      SetEvent();
      ResumeLayout();
    }
  }
}
