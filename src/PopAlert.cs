/*
 * Shows a modal alert and reports when it is dismissed. OnLaunch fills in the texts, chooses the
 * info or error styling, grows the message and button groups from zero height, and fades in a
 * black backdrop. ButtonPressed reverses this, flashes the button, and removes the object half a
 * second later. When the button group has finished shrinking, OnComplete sends the stored event
 * name, with the argument false, to the GameObject found by the stored name. OnLaunch has to run
 * before ButtonPressed, because it assigns every reference and receiver field that the later
 * methods read.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopAlert : MonoBehaviour
{
    private Image hFader;

    private GameObject hMainGroup;
    private GameObject hButtonGroup;

    private string sReceiverName;
    private string sReceiverEvent;

    // Use this for initialization
    public void OnLaunch(string mainText, string confirmText, int type, string receiverName, string receiverEvent)
    {
        // Get references
        hFader = transform.FindChild("Fader").GetComponent<Image>();
        hMainGroup = transform.FindChild("MainGroup").gameObject;
        hButtonGroup = transform.FindChild("ButtonGroup").gameObject;
        // Initiate fader
        hFader.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        // A Y scale of zero collapses both groups, so the elastic tweens at the end of this method
        // can grow them to full height.
        hMainGroup.transform.localScale = new Vector3(1, 0, 1);
        hButtonGroup.transform.localScale = new Vector3(1, 0, 1);

        sReceiverName = receiverName;
        sReceiverEvent = receiverEvent;

        gameObject.transform.Find("MainGroup/MainText").GetComponent<Text>().text = mainText;
        gameObject.transform.Find("ButtonGroup/ButtonText").GetComponent<Text>().text = confirmText;

        // Type 0 keeps the info styling and type 1 the error styling. Any other value hides
        // neither color group, starts no bar animation and plays no sound.
        if (type == 0)
        {
            gameObject.transform.Find("MainGroup/ErrorColorGroup").gameObject.SetActive(false);
            gameObject.transform.Find("ButtonGroup/ErrorColorGroup").gameObject.SetActive(false);
            StartCoroutine("OnAnimateBars", gameObject.transform.Find("MainGroup/InfoColorGroup"));
            SoundManager.instance.PlayAlert1();
        }
        else if (type == 1)
        {
            gameObject.transform.Find("MainGroup/InfoColorGroup").gameObject.SetActive(false);
            gameObject.transform.Find("ButtonGroup/InfoColorGroup").gameObject.SetActive(false);
            StartCoroutine("OnAnimateBars", gameObject.transform.Find("MainGroup/ErrorColorGroup"));
            SoundManager.instance.PlayAlert2();
        }

        iTween.ScaleTo(hMainGroup, iTween.Hash("scale", new Vector3(1,1,1), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
        iTween.ScaleTo(hButtonGroup, iTween.Hash("scale", new Vector3(1, 1, 1), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));

        // The backdrop fades from fully transparent to half-opaque black over 0.2 seconds.
        StartCoroutine(OnFadeImage(hFader, 0.5f, 0.2f));
    }

    // Animate the slider bars
    private IEnumerator OnAnimateBars(Transform color_group)
    {
        Transform alert_up_bar = color_group.Find("AlertUpBar");
        Transform alert_down_bar = color_group.Find("AlertDownBar");

        Vector3 alert_up_bar_position = alert_up_bar.localPosition;
        Vector3 alert_down_bar_position = alert_down_bar.localPosition;

        float mover = 0.0f;
        while(true)
        {
            // Mover advances 50 units per second and wraps at 50, so the bars slide in opposite
            // directions and jump back once a second. After 0.3 s the up bar sits at x -685 and
            // the down bar at -715.
            mover = (mover + Time.deltaTime * 50) % 50;
            alert_up_bar_position.x = -700 + mover;
            alert_up_bar.localPosition = alert_up_bar_position;

            alert_down_bar_position.x = -700 - mover;
            alert_down_bar.localPosition = alert_down_bar_position;
            yield return null;
        }
    }

    public void ButtonPressed()
    {
        iTween.ScaleTo(hMainGroup, iTween.Hash("scale", new Vector3(1, 0, 1), "easetype", iTween.EaseType.easeInExpo, "time", 0.25f));
        // Only this tween carries the OnComplete callback, so the receiver is notified once, after
        // 0.25 seconds. That is before the Destroy coroutine removes the object at 0.5 seconds.
        iTween.ScaleTo(hButtonGroup, iTween.Hash("scale", new Vector3(1, 0, 1), "easetype", iTween.EaseType.easeInExpo, "time", 0.25f,"oncompletetarget", gameObject, "oncomplete","OnComplete"));
        StartCoroutine(OnFadeImage(hFader, 0.0f, 0.5f));
        StartCoroutine("Destroy");

        StartCoroutine("OnEnlightImage", gameObject.transform.Find("ButtonGroup/ButtonBackground").GetComponent<Image>());
    }

    private void OnComplete()
    {
        // An empty name or event means no one is notified, and a receiver that cannot be found is
        // skipped without error.
        if (sReceiverName.Length > 0 && sReceiverEvent.Length > 0)
        {
            GameObject hReceiver = GameObject.Find(sReceiverName);
            if (hReceiver != null)
            {
                hReceiver.SendMessage(sReceiverEvent, false);
            }
        }
    }

    IEnumerator Destroy()
    {
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }

    IEnumerator OnEnlightImage(Image targetImage)
    {

        // The button background turns white for 0.15 seconds, then returns to dark grey.
        targetImage.color = new Color(1,1,1,1);
        yield return new WaitForSeconds(0.15f);
        targetImage.color = new Color(0.13f, 0.13f, 0.13f, 1);
    }

    IEnumerator OnFadeImage(Image targetImage, float targetOpacity, float fadingTime)
    {
        targetImage.enabled = true;
        float startOpacity = targetImage.color.a;
        float time = 0;

        float current_opacity = startOpacity;
        // The loop can stop on exact equality because Clamp01 caps the ratio at 1, where Lerp
        // returns the target itself. Going from 0 towards 0.5 over 0.2 s, the alpha is 0.25 at 0.1
        // s.
        while (current_opacity != targetOpacity)
        {
            time += Time.deltaTime;

            current_opacity = Mathf.Lerp(startOpacity, targetOpacity, Mathf.Clamp01(time / fadingTime));
            targetImage.color = new Color(0, 0, 0, current_opacity);

            yield return null;
        }
        // A backdrop faded out completely is disabled, so it is no longer drawn.
        if (targetOpacity == 0.0f)
        {
            targetImage.enabled = false;
        }
    }
}
