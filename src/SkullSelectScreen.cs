/*
 * Runs the challenge (skull) picker. SkullSelectScreen is the framed modal popup, and
 * SkullScrollContent is a separate scrollable layer placed on DtDScreenManager.scrollStage and
 * drawn through DtDScreenManager.camera. show() attaches the content, refreshes it and pushes a
 * touch context holding every button, toggle button and the scroll layer; onClose undoes this, so
 * the two calls are meant to be paired. Flipping a challenge toggle activates or deactivates that
 * ChallengeModel, and the holder then recomputes the active count and XP bonus shown in its
 * labels.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkullSelectScreen : GameScreen
{
    private SkullScrollContent scrollContent;
    private bool isInteractive = false;
    
    public SkullSelectScreen() : base("skullsPopupBG")
    {
        buttons["popupSkulls_close"].SignalRelease += onClose;

        buttons["popupSkulls_close"].clickSoundName = "skull_toggle_on";

        scrollContent = new SkullScrollContent(this);

        DtDScreenManager.setScrollSize(placeholders["mask"]);

        // expand the bkg so there's space for the scrollview
        images["challenge_bkg"].scaleY = 1.1f * placeholders["mask"].height / images["challenge_bkg"].height;

        // fill out a ton of blank bkgs so they show through - work around weird scrolling issues
        for (int i = 0; i < 30; ++i)
        {
            // Each copy shares the background's sprite, scale and position. It goes in at child
            // index 1, so it sits behind the children added later.
            FSprite bkg = new FSprite(images["challenge_bkg"].element.name);
            bkg.scaleX = images["challenge_bkg"].scaleX;
            bkg.scaleY = images["challenge_bkg"].scaleY;
            bkg.SetPosition(images["challenge_bkg"].GetPosition());
            AddChildAtIndex(bkg, 1);
        }

        AddModal();

        // make sure this is on top if there's bonus labels
        images["challenges_border_top"].MoveToFront();
        images["challenges_border_bottom"].MoveToFront();
        
        foreach (FLabel label in labels.Values)
        {
            label.MoveToFront();
        }
    }

    /// <summary>
    /// With state false, every challenge toggle is disabled and its on/off buttons lose their
    /// delegates. With true, each of those buttons gets the toggle's data. Either way the toggle's
    /// XP label is hidden and then linked to the "on" state. isInteractive also decides whether
    /// onClose archives the active challenges.
    /// </summary>
    public void setInteractive(bool state)
    {
        isInteractive = state;
        foreach (FToggle toggle in scrollContent.skulls.Keys)
        {
            toggle.isEnabled = state;
            
            // hide bonus
            scrollContent.labels[toggle.data + "XP"].isVisible = false;
            
            if (!state)
            {
                // clear on/off buttons to prevent popups
                foreach (FButton button in toggle.buttons.Values)
                {
                    button.ClearButtonDelegates();
                }
            }
            else
            {
                // add levels
                foreach (FButton button in toggle.buttons.Values)
                {
                    button.data = toggle.data;
                }
            }

            toggle.linkNodeToState(scrollContent.labels[toggle.data + "XP"], "on");
        }
    }

    public void show()
    {
        DtDScreenManager.camera.enabled = true;
        DtDScreenManager.scrollStage.AddChild(scrollContent);

        // Refresh runs on both sides of resetting y to 0, so the content is rebuilt before and
        // after it is moved back to the top.
        scrollContent.Refresh(this);
        scrollContent.y = 0; // I don't know why this is need but it is.
        scrollContent.Refresh(this);

        // A new touch context is pushed first. Every AddToTouchableContext call below goes into
        // it, and onClose removes it.
        Futile.touchManager.AddTouchableContext();
        
        // touch all buttons
        foreach (FNode node in buttons.Values)
        {
            Futile.touchManager.AddToTouchableContext(node);
        }

        foreach (FNode node in scrollContent.buttons.Values)
        {
            Futile.touchManager.AddToTouchableContext(node);
        }

        // add toggles
        foreach (FToggle toggle in scrollContent.toggles.Values)
        {
            foreach (FNode node in toggle.buttons.Values)
            {
                Futile.touchManager.AddToTouchableContext(node);
            }
        }

        // add scrollview
        Futile.touchManager.AddToTouchableContext(scrollContent);
    }

    public void onClose(FButton button)
    {
        if (container != null)
        {
            RemoveFromContainer();
        }
        scrollContent.RemoveFromContainer();

        // Active challenges are archived only when the picker was made interactive.
        if (isInteractive)
        {
            Player.instance.ArchiveActiveChallenges();
        }

        DtDScreenManager.camera.enabled = false;
        DtDScreenManager.RefreshScreens();

        Futile.touchManager.RemoveTouchableContext();
        Futile.touchManager.ClearTouchConstraints();
    }

    public void refreshTotals()
    {
        List<ChallengeModel> list = ChallengeModel.GetActiveChallenges();

        // Each bonus is truncated to a whole percent before summing. For example, active bonuses
        // of 0.25 and 0.5 give 25 + 50 = 75, shown as "XP MULTIPLIER: +75%".
        int bonus = 0;
        foreach (ChallengeModel model in list)
        {
            bonus += (int)(model.xpBonus * 100.0f);
        }

        labels["bonusValue"].text = "XP MULTIPLIER: +" + bonus + "%";
        labels["skullsActive"].text = "Challenges:";
        labels["skullsActiveValue"].text = list.Count + "";
    }
}

class SkullScrollContent : GameScreen, FMultiTouchableInterface
{
    /// <summary>
    /// Vertical movement, in touch units, that a press must exceed before it turns into a scroll
    /// drag.
    /// </summary>
    public const int MIN_DRAG_THRESHOLD = 5;

    public RXScroller scroller;
    /// <summary>
    /// Maps each visible challenge toggle to its challenge id, and is rebuilt by every Refresh.
    /// </summary>
    public Dictionary<FToggle, int> skulls;
    public FSprite topCover;
    public FSprite bottomCover;

    /// <summary>
    /// Sentinel meaning no press is in progress. downPoint holds it until a touch begins inside the
    /// camera's pixel rect.
    /// </summary>
    private static readonly Vector2 NULL_VECTOR = new Vector2(10000, 10000);
    private Vector2 downPoint = NULL_VECTOR;

    public SkullScrollContent(SkullSelectScreen holder) : base("skullsPopupScroll")
    {
        // Scrolling starts from the current y and is bounded at plus or minus rootHeight / 2.8,
        // for example ±200 for a root height of 560.
        scroller = new RXScroller(y, -rootHeight / 2.8f, rootHeight / 2.8f);

        EnableMultiTouch();

        foreach (ChallengeModel model in BaseModel<ChallengeModel>.All)
        {
            if (!labels.ContainsKey(model.name + "XP")) continue;
            // Each challenge's XP label has "-" turned into "+" and "2%" replaced by its own
            // bonus, so an xpBonus of 0.25 reads "25%". Challenges with no such label are skipped.
            labels[model.name + "XP"].text = labels[model.name + "XP"].text.Replace("-", "+").Replace("2%", (model.xpBonus * 100.0f) + "%");
        }

        topCover = new FSprite("challenges_border_top");
        AddChild(topCover);

        bottomCover = new FSprite("challenges_border_bottom");
        AddChild(bottomCover);
        
        Refresh(holder);
    }

    /// <summary>
    /// Called each frame while the content is on stage. y follows the scroller, and the covers are
    /// repositioned, only on frames where scroller.Update() returns true.
    /// </summary>
    private void Update()
    {
        if (scroller != null && scroller.Update())
        {
            y = -(scroller.GetPos());
            SetTopAndBottomPositions();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // The frame callback is tied to stage membership, so it stops once the content is removed.
        Futile.instance.SignalUpdate += Update;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        Futile.instance.SignalUpdate -= Update;
    }

    /// <summary>
    /// Walks challenge ids from 1 upward and stops at the first id BaseModel lacks, so a gap in the
    /// ids ends the scan. A challenge with a toggle in the layout is shown, enabled, set to its
    /// active state and given a toggle handler.
    /// </summary>
    public void Refresh(SkullSelectScreen holder)
    {
        // create to store id's
        skulls = new Dictionary<FToggle, int>();

        // tabulate
        int total = 0;
        int id = 1;
        List<string> added = new List<string>();
        while (BaseModel<ChallengeModel>.ContainsId(id))
        {
            ChallengeModel model = BaseModel<ChallengeModel>.Find(id);
            if (toggles.ContainsKey(model.name))
            {
                FToggle skullToggle = toggles[model.name];
                added.Add(model.name);
                toggles[model.name].isVisible = true;
                toggles[model.name].isEnabled = true;
                ++total;

                skulls.Add(skullToggle, id++);
                skullToggle.state = "off";

                if (ChallengeModel.IsChallengeActive(model.name))
                {
                    skullToggle.state = "on";
                }

                string skullName = model.name;

                skullToggle.buttons["on"].clickSoundName = "button_tap";
                skullToggle.buttons["off"].clickSoundName = "skull_menu";

                // The handler checks the toggle's state when signalled: "off" activates the
                // challenge and anything else deactivates it. Afterwards the holder's totals are
                // recomputed.
                skullToggle.SignalToggle += delegate(FToggle tog)
                {
                    if (tog.state == "off")
                    {
                        ChallengeModel.ActivateChallenge(skullName);
                    }
                    else
                    {
                        ChallengeModel.DeactivateChallenge(skullName);
                    }

                    holder.refreshTotals();
                    return true;
                };
                holder.refreshTotals();
            }
            else
            {
                // No toggle for this challenge in the layout: its labels, where there are any, are hidden.
                if (labels.ContainsKey(model.name + "_name")) labels[model.name + "_name"].isVisible = false;
                if (labels.ContainsKey(model.name + "_bonus")) labels[model.name + "_bonus"].isVisible = false;
                // id advances in both branches; in the toggle branch it is incremented inside
                // skulls.Add.
                ++id;
            }
        }

        // clean out the children
        foreach (string model in toggles.Keys)
        {
            // Toggles not matched to any challenge are removed along with their _name and _bonus
            // labels, which must exist for each such toggle.
            if (!added.Contains(model))
            {
                RemoveChild(toggles[model]);
                RemoveChild(labels[model + "_name"]);
                RemoveChild(labels[model + "_bonus"]);
            }
        }


        SetTopAndBottomPositions();
    }

    public void HandleMultiTouch(FTouch[] touches)
    {
        if (touches.Length == 0)
        {
            return;
        }

        switch (touches[0].phase)
        {
            case TouchPhase.Began:
            {
                // A press counts only if it lands inside the scroll camera's pixel rect. Otherwise
                // downPoint stays at the sentinel and later moves are ignored.
                if (DtDScreenManager.camera.pixelRect.Contains(DtDScreenManager.camera.WorldToScreenPoint(touches[0].position)))
                {
                    downPoint = touches[0].position;
                }
            }            
            break;

            case TouchPhase.Moved:
            {
                if (downPoint != NULL_VECTOR)
                {
                    if (scroller.isDragging)
                    {
                        scroller.UpdateDrag(touches[0].position.y);
                        y = -(scroller.GetPos());
                    }
                    else
                    {
                        // The drag begins once the finger moves more than MIN_DRAG_THRESHOLD
                        // vertically from the press. From y = 100, a move to 104 does nothing and
                        // a move to 106 starts the drag.
                        if (Mathf.Abs(touches[0].position.y - downPoint.y) > MIN_DRAG_THRESHOLD)
                        {
                            scroller.BeginDrag(touches[0].position.y);
                            y = -(scroller.GetPos());
                            Debug.Log("TODO: JUST SEE IF THIS IS STILL NEEDED");
                        }
                    }
                }
            }
            break;

            case TouchPhase.Ended:
            {
                if (downPoint != NULL_VECTOR)
                {
                    // Ending the drag resets downPoint, so the next gesture must again begin
                    // inside the camera rect.
                    scroller.EndDrag(touches[0].position.y);
                    y = -(scroller.GetPos());
                    downPoint = NULL_VECTOR;
                }
            }
            break;
        }

        SetTopAndBottomPositions();
    }

    /// <summary>
    /// The covers are children of the scrolled content, so their fixed global positions are
    /// converted to local space each time y changes, keeping them at the same screen height.
    /// Resources whose suffix contains "iphone" use a smaller pair of offsets.
    /// </summary>
    public void SetTopAndBottomPositions()
    {
        if (Futile.resourceSuffix.Contains("iphone"))
        {
            topCover.SetPosition(GlobalToLocal(new Vector2(0, 217.0f)));
            bottomCover.SetPosition(GlobalToLocal(new Vector2(0, -204.0f)));
        }
        else
        {
            topCover.SetPosition(GlobalToLocal(new Vector2(0, 325.5f)));
            bottomCover.SetPosition(GlobalToLocal(new Vector2(0, -307.0f)));
        }
    }
}
