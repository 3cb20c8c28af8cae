using UnityEngine;

public class TMessageBox : MonoBehaviour
{
    public UILabel LabelContent;
    public UILabel LabelConfirm;
    public UILabel LabelCancel;
    public UIButton ButtonConfirm;
    public UIButton ButtonCancel;
    private object arg1;
    private object arg2;
    private object arg5;
    private bool _noCancel;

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
    public void MessageBox(object arg1, object arg2, object arg3, object arg4 = null, object arg5 = null)
    {
        UIEventListener uiEvent1 = null;
        UIEventListener uiEvent2 = null;

        UIEventListener.VoidDelegate ui1 = null;
        UIEventListener.VoidDelegate ui2 = null;
        uiEvent1 = UIEventListener.Get(ButtonConfirm.gameObject);
        if (this.arg1 != null)
        {
            UIEventListener.VoidDelegate handler = this.arg1 as UIEventListener.VoidDelegate;
            uiEvent1.onClick -= handler;
        }

        if (!_noCancel)
        {

            uiEvent2 = UIEventListener.Get(ButtonCancel.gameObject);
            LabelCancel.text = StringTable.STR_5;
        }
        if (this.arg2 != null && uiEvent2 != null)
        {
            UIEventListener.VoidDelegate handler = this.arg2 as UIEventListener.VoidDelegate;
            uiEvent2.onClick -= handler;
        }
        if (arg1 != null && uiEvent1 != null)
        {
            ui1 = arg1 as UIEventListener.VoidDelegate;
            uiEvent1.onClick += ui1;
        }

        if (arg2 != null && uiEvent2 != null)
        {
            ui2 = arg2 as UIEventListener.VoidDelegate;
            uiEvent2.onClick += ui2;
        }



        this.arg1 = arg1;
        this.arg2 = arg2;
        this.arg5 = arg5;
        LabelContent.text = (string)arg3;

        if (arg4 != null)
            LabelConfirm.text = (string)arg4;
        else
            LabelConfirm.text = StringTable.STR_4;
    }
    #region message box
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
