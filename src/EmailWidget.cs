/*
 * Shows an email signup form and, after the server confirms, a thanks screen. The constructor
 * builds both screens from named meta containers, wires a text-entry field to the email button and
 * label, and starts with the verification toggle "off" and the submit toggle "locked". Keyboard
 * Done and the submit toggle both lead to Submit. Submit only proceeds while the verification
 * toggle is "on": it starts a spinner on Futile's update signal and posts the device identifier
 * and the entered text as JSON. The response callback stops the spinner, then either swaps to the
 * thanks screen or shows the server's message, and fires a one-shot callback.
 */
using System.Collections.Generic;

/// <summary>
/// Email registration widget. Uses the playground server side API
/// in order to get all.
/// </summary>
public class EmailWidget : FContainer {

      // what to display for each.
      public MetaContainer entryScreen;
      public MetaContainer thanksScreen;

      // the remote label that is filled with whatever the user
      // is inputting.
      FTextEntryField entryField;

      FSprite spinner;


      public delegate void OnSubmissionComplete();


      /// <summary>
      /// Both names must refer to meta containers holding an "emailButton" button, an "emailText"
      /// label, "submitToggle" and "verificationToggle" toggles and a "more_gems_email_spinner"
      /// image, because every lookup below indexes those keys directly.
      /// </summary>
      public EmailWidget(string entry_screen_metacontainer, string thanks_screen_metacontainer) {
          entryScreen = new MetaContainer(entry_screen_metacontainer, false);
          thanksScreen = new MetaContainer(thanks_screen_metacontainer, false);

          AddChild(entryScreen);
          AddChild(thanksScreen);

          thanksScreen.isVisible = false;

          entryField = new FTextEntryField( entryScreen.buttons["emailButton"], entryScreen.labels["emailText"]);
          entryField.signalTextEntryDone += HandleTextDone;

          entryScreen.toggles["submitToggle"].SignalToggle += HandleSubmitToggle;
          entryScreen.toggles["verificationToggle"].SignalToggle += HandleVerificationToggle;

          entryScreen.toggles["verificationToggle"].state = "off";
          entryScreen.toggles["submitToggle"].state = "locked";


          spinner = entryScreen.images["more_gems_email_spinner"];
          spinner.isVisible = false;
      }

      public static string SUBMIT_URL = "http://dtd.example/webviews/register_json";

      public void Reset() {
        entryField.Text = "ENTER YOUR EMAIL";
        entryScreen.toggles["verificationToggle"].state = "off";
        entryScreen.toggles["submitToggle"].state = "locked";
        spinner.isVisible = false;
      }

      /// <summary>
      /// Handles the time the user hits Done on the on-device keyboard.
      /// </summary>
      /// <param name="tf"></param>
      private void HandleTextDone(FTextEntryField tf) {
        Submit();
      }

      private bool HandleSubmitToggle(FToggle toggle) {
        if(toggle.state == "on") {
          UnityEngine.Debug.Log("SUBMIT TOGGLE");
          Submit();
          // StopSpinner makes this toggle visible again once a response arrives.
          entryScreen.toggles["submitToggle"].isVisible = false;
        }else{
          UnityEngine.Debug.Log("LOCKED");
        }
        return false;
      }

      private bool HandleVerificationToggle(FToggle toggle) {
        // Sets the submit toggle from the state this handler sees: "off" makes submit "on", and
        // any other state locks it.
        if(toggle.state == "off") {
          entryScreen.toggles["submitToggle"].state = "on";
        } else {
          entryScreen.toggles["submitToggle"].state = "locked";
        }

        return true;
      }

      public OnSubmissionComplete onSubmissionSuccess;
      public OnSubmissionComplete onSubmissionFailure;

      public void Submit() {
        if(entryScreen.toggles["verificationToggle"].state != "on") {
            return;
          }

        StartSpinner();


        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties["device_unique_identifier"] = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        properties["age_gate"] = "yes";
        properties["email_address"] = entryField.Text;
        // The callback runs when the post returns; the reply must be JSON with a boolean "success"
        // and, when that is false, a string "message".
        PlaygroundSDK.PostJSON(SUBMIT_URL, properties, ((string obj) => {
          StopSpinner();

          Dictionary<string, object> jsonResponse = MiniJsonExtensions.dictionaryFromJson(obj);

          if((bool)jsonResponse["success"] == true) {
            entryScreen.isVisible = false;
            thanksScreen.isVisible = true;

            if(onSubmissionSuccess != null) {
              onSubmissionSuccess();
            }
            // Each callback is cleared after it fires, so it runs at most once per assignment and
            // must be set again before another submit.
            onSubmissionSuccess = null;

          }else{
            PlaygroundSDK.ShowNativeNotification("Uh oh!", (string)jsonResponse["message"]);
            if(onSubmissionFailure != null) {
              onSubmissionFailure();
            }
            onSubmissionFailure = null;
          }
        }));

      }

      private void StartSpinner() {
        Futile.instance.SignalUpdate += Spin;
        entryScreen.labels["emailText"].isVisible = false;
        entryScreen.buttons["emailButton"].isVisible = false;
        entryScreen.toggles["submitToggle"].isVisible = false;
        spinner.isVisible = true;
      }

      private void Spin() {
        // Turns 180 degrees per second whatever the frame rate; at 60 fps deltaTime is about
        // 0.0167, so about 3 degrees per frame.
        spinner.rotation += 180 * UnityEngine.Time.deltaTime;
      }

      private void StopSpinner() {
        // Removes the handler that StartSpinner added; each start needs one matching stop, or Spin
        // stays attached to every update.
        Futile.instance.SignalUpdate -= Spin;
        entryScreen.labels["emailText"].isVisible = true;
        entryScreen.buttons["emailButton"].isVisible = true;
        entryScreen.toggles["submitToggle"].isVisible = true;
        spinner.isVisible = false;
      }

}
