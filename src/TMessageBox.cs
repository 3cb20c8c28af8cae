/*
 * Reusable dialog. Init wires the confirm button, and the cancel button unless noCancel is set, to
 * handlers that hide the box. Each MessageBox call then swaps in the caller's callbacks and sets
 * the text and captions. Because the previous callbacks are removed before the new ones are added,
 * only the latest pair fires alongside the hiding handlers. Callbacks arrive as object and take
 * effect only when they are UIEventListener.VoidDelegate.
 */
using UnityEngine;

public class TMessageBox : MonoBehaviour
{
    public UILabel LabelContent;
    public UILabel LabelConfirm;
    public UILabel LabelCancel;
    public UIButton ButtonConfirm;
    public UIButton ButtonCancel;
    private object _onConfirm;
    private object _onCancel;
    private object arg5;
    private bool _noCancel;

    /// <summary>
    /// With noCancel the cancel widgets are never looked up, and MessageBox then leaves the cancel
    /// button untouched.
    /// </summary>
    public bool Init(bool noCancel = false)
    {
        gameObject.SetActive(true);

        //说明
        LabelContent = transform.FindChild("panel/tipslab").GetComponentsInChildren<UILabel>(true)[0];

        //确定按钮
        LabelConfirm = transform.FindChild("panel/confirmbtn/Label").GetComponentsInChildren<UILabel>(true)[0];
        ButtonConfirm = transform.FindChild("panel/confirmbtn").GetComponentsInChildren<UIButton>(true)[0];
        var uiEvent = UIEventListener.Get(ButtonConfirm.gameObject);
        uiEvent.onClick += OnClickConfirm;

        //取消按钮
        _noCancel = noCancel;
        if (noCancel)
        {
            return true;
        }
        LabelCancel = transform.FindChild("panel/cancelbtn/Label").GetComponentsInChildren<UILabel>(true)[0];
        ButtonCancel = transform.FindChild("panel/cancelbtn").GetComponentsInChildren<UIButton>(true)[0];
        uiEvent = UIEventListener.Get(ButtonCancel.gameObject);
        uiEvent.onClick += OnClickCancel;

        return true;
    }


    /// <summary>
    /// 参数1：按确定后 回调 UIEventListener.VoidDelegate
    /// 参数2：按取消后 回调 UIEventListener.VoidDelegate
    /// 参数3，内容 string             
    /// 参数4：按钮名称              
    /// </summary>
    public void MessageBox(object onConfirm, object onCancel, object content, object confirmText = null, object arg5 = null)
    {
        UIEventListener confirmEvent = UIEventListener.Get(ButtonConfirm.gameObject);
        UIEventListener cancelEvent = null;
        // Removes the previous call's callback so callbacks do not pile up across repeated calls.
        if (_onConfirm != null)
        {
            confirmEvent.onClick -= _onConfirm as UIEventListener.VoidDelegate;
        }

        if (!_noCancel)
        {

            cancelEvent = UIEventListener.Get(ButtonCancel.gameObject);
            // The cancel caption is reset on every call; the confirm caption is set below from
            // confirmText or STR_4.
            LabelCancel.text = StringTable.STR_5;
        }
        if (_onCancel != null && cancelEvent != null)
        {
            cancelEvent.onClick -= _onCancel as UIEventListener.VoidDelegate;
        }
        if (onConfirm != null && confirmEvent != null)
        {
            confirmEvent.onClick += onConfirm as UIEventListener.VoidDelegate;
        }

        if (onCancel != null && cancelEvent != null)
        {
            cancelEvent.onClick += onCancel as UIEventListener.VoidDelegate;
        }



        _onConfirm = onConfirm;
        _onCancel = onCancel;
        this.arg5 = arg5;
        // content must be a string or null; any other type throws on the cast.
        LabelContent.text = (string)content;

        if (confirmText != null)
            LabelConfirm.text = (string)confirmText;
        else
            LabelConfirm.text = StringTable.STR_4;
    }
    #region message box
    /// <summary>
    /// Added in Init before any caller callback, so the box hides before the caller's confirm
    /// callback runs.
    /// </summary>
    void OnClickConfirm(GameObject go)
    {
        Hide();
    }
    void OnClickCancel(GameObject go)
    {
        Hide();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    #endregion
}
