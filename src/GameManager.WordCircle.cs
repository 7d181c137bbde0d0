/*
 * Builds and runs the letter circle of a word game. It sizes the answer grid from the number of
 * words and the longest word, and places one button per letter of the main word around a parent
 * transform. It then turns a mouse drag across those buttons into a typed word and, on release,
 * checks that word against the level's word list and its hidden or special words. It pays out
 * coins or points and saves the indexes of found words through PlayerPrefs and GameCenter storage.
 * The shared fields mainWriteText, circleSelectNumber and circleWordSelect carry the selection
 * from the drag to the check. The rearrangeCircleWord flag blocks input and reshuffling while
 * buttons are being built or reordered.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Diagnostics;
using Stopwatch = System.Diagnostics.Stopwatch;
using Debug = UnityEngine.Debug;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Sets the GridLayoutGroup of the answer panel and of one row. Challenge mode always gets
    /// fixed 30x30 row cells. Otherwise the size blocks below are not exclusive: every block whose
    /// range matches overwrites the earlier ones, so the last match in source order wins. For
    /// example, maxLines 24 and maxWord 6 pass the blocks at 98, 118, 128 and 152, and end with
    /// scaleRow 25, theSecondScale 20 and a fixed count of 11 rows.
    /// </summary>
    void SetupRows(int maxLines, int maxWord)
    {
        Debug.Log("maxLines: " + maxLines + " , maxWord: " + maxWord);
        GridLayoutGroup panelSet = mainAnswerPanel.GetComponent<GridLayoutGroup>();
        GridLayoutGroup rowSet = mainRowLine.GetComponent<GridLayoutGroup>();

        if (GameCenter.challengeTimer)
        {
            rowSet.cellSize = new Vector2(30, 30);
            rowSet.spacing = new Vector2(3, 0);
        }
        else
        {
            // scaleRow becomes the panel cell height and, on the normal path, the square row cell
            // size. theSecondScale is the row cell size used only when specialStatus is set.
            int scaleRow = 0;
            int theSecondScale = 0;
            bool specialStatus = false;
            // Up to four lines, only this block applies, because every later block needs more
            // lines. A 500-wide column is used, and words longer than six letters shrink: maxWord
            // 8 gives 70 - 30 = 40.
            if (maxLines <= 4)
            {
                if (maxWord <= 6)
                {
                    scaleRow = 60;
                }
                else
                {
                    scaleRow = 70 - (maxWord - 5) * 10;
                }
                panelSet.cellSize = new Vector2(500, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.constraint = GridLayoutGroup.Constraint.Flexible;
            }
            // From five lines on, short words shrink by 10 per extra line, so 7 lines give 60 - 30
            // = 30. Results below 20, such as -20 for 12 lines, are raised to 20 at the end unless
            // a later block sets specialStatus.
            if (maxLines >= 5)
            {
                if (maxWord <= 6)
                {
                    scaleRow = 60 - ((maxLines - 4) * 10);
                }
                else
                {
                    scaleRow = 65 - ((maxWord - 5) * 10);
                }
            }
            // Two-column layouts start here. With 6 lines and 4-letter words both this block and
            // the next match, so the next block's 35 and spacing of -15 are what remain.
            if (maxLines > 4 && maxLines <= 10 && (maxWord >= 3 && maxWord <= 4))
            {
                scaleRow = 40;
                panelSet.spacing = new Vector2(-30, 0);
                panelSet.cellSize = new Vector2(220, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            if (maxLines > 4 && maxLines <= 12 && (maxWord >= 4 && maxWord <= 5))
            {
                scaleRow = 35;
                panelSet.spacing = new Vector2(-15, 0);
                panelSet.cellSize = new Vector2(220, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            if (maxLines > 4 && maxLines <= 16 && (maxWord >= 6 && maxWord <= 7))
            {
                scaleRow = 25;
                panelSet.spacing = new Vector2(-15, 0);
                panelSet.cellSize = new Vector2(220, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            // Placed after the two-column block at 77, so 7 or 8 lines of 6 or 7 letters end up in
            // a single column.
            if (maxLines > 6 && maxLines <= 8 && (maxWord >= 6 && maxWord <= 10))
            {
                scaleRow = 25;
                panelSet.spacing = new Vector2(-15, 0);
                panelSet.cellSize = new Vector2(220, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 1;
            }

            if (maxLines > 17 && maxLines <= 27 && maxWord == 6)
            {
                scaleRow = 20;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 3;
            }
            if (maxLines > 16 && maxLines <= 20 && (maxWord >= 6 && maxWord <= 9))
            {
                scaleRow = 20;
                panelSet.spacing = new Vector2(-15, 0);
                panelSet.cellSize = new Vector2(220, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            if (maxLines > 20 && maxLines <= 27 && maxWord == 6)
            {
                scaleRow = 20;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 3;
            }
            // From this block on, specialStatus is set. The final sizing then uses scaleRow as
            // given, with no minimum and no +10, and uses theSecondScale for the row cells.
            if (maxLines > 22 && maxLines <= 24 && (maxWord >= 6 && maxWord <= 9))
            {
                scaleRow = 24;
                theSecondScale = 18;
                specialStatus = true;
                panelSet.spacing = new Vector2(25, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            if (maxLines > 24 && maxLines <= 36 && (maxWord >= 6 && maxWord <= 9))
            {
                scaleRow = 24;
                theSecondScale = 18;
                specialStatus = true;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 3;
            }
            // Switches to a fixed count of 11 rows, so columns grow with the line count. It
            // overrides the column-count blocks before it for 6-letter words at 23 to 33 lines.
            if (maxLines > 22 && maxLines <= 33 && maxWord == 6)
            {
                scaleRow = 25;
                theSecondScale = 20;
                specialStatus = true;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                panelSet.constraintCount = 11;
            }
            if (maxLines == 22 && maxWord >= 7)
            {
                scaleRow = 27;
                theSecondScale = 20;
                specialStatus = true;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(200, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                panelSet.constraintCount = 11;
            }
            if (maxLines >= 25 && maxWord >= 7)
            {
                scaleRow = 22;
                theSecondScale = 15;
                specialStatus = true;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(130, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 3;
            }
            if (maxLines >= 13 && maxLines <= 20 && (maxWord >= 8))
            {
                scaleRow = 30;
                theSecondScale = 20;
                specialStatus = true;
                panelSet.spacing = new Vector2(0, 0);
                panelSet.cellSize = new Vector2(200, panelSet.cellSize.y);
                panelSet.startAxis = GridLayoutGroup.Axis.Vertical;
                panelSet.childAlignment = TextAnchor.MiddleCenter;
                panelSet.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                panelSet.constraintCount = 2;
            }
            Debug.Log("scaleRow: " + scaleRow);
            // Special layouts get panel height scaleRow and row cells of theSecondScale. Other
            // layouts get a height of at least 30 and row cells of at least 20: scaleRow 60 gives
            // a height of 70 and cells of 60x60, and scaleRow -20 gives 30 and 20x20.
            if (specialStatus)
            {
                panelSet.cellSize = new Vector2(panelSet.cellSize.x, scaleRow);
                rowSet.cellSize = new Vector2(theSecondScale, theSecondScale);
            }
            else
            {
                panelSet.cellSize = new Vector2(panelSet.cellSize.x, Math.Max(20, scaleRow) + 10);
                rowSet.cellSize = new Vector2(Math.Max(20, scaleRow), Math.Max(20, scaleRow));
            }
        }
    }

    /// <summary>
    /// Each UTF-16 char becomes one circle button, so the button count equals the string length.
    /// </summary>
    char[] GetWordLetters(string text)
    {
        return text.ToCharArray();
    }

    /// <summary>
    /// Keeps the first letters of the word for a challenge round, with step clamped to 1..3 and 3 -
    /// step letters dropped from the end. "ABCDEFG" at step 1 gives "ABCDE", and at step 3 gives
    /// the whole word. The word must have at least 3 - step letters, or Substring throws.
    /// </summary>
    string GetchallengeTimerWords(string word, int step)
    {
        step = Mathf.Clamp(step, 1, 3);
        word = word.Substring(0, word.Length - (3 - step));
        return word;
    }

    /// <summary>
    /// Returns exactly the tail that GetchallengeTimerWords drops, so head + tail rebuilds the
    /// word. "ABCDEFG" at step 1 gives "FG"; at step 3 nothing is left.
    /// </summary>
    string GetchallengeTimerEndWords(string word, int step)
    {
        step = Mathf.Clamp(step, 1, 3);
        word = word.Substring(word.Length - (3 - step));
        return word;
    }

    /// <summary>
    /// levelNumber is one-based here, so level 1 reads levels[0].
    /// </summary>
    string GetMainOrginalWord()
    {
        return chapterWords.levels[levelNumber - 1].mainWordText;
    }

    /// <summary>
    /// Destroys every letter button that still exists and nulls the array, so the next
    /// CircleWordBuilder allocates a fresh one sized to the new word.
    /// </summary>
    void DestroyCircleWords()
    {
        if (circleWords == null) return;
        for (int i = 0; i < circleWords.Length; i++)
        {
            if (circleWords[i])
            {
                Destroy(circleWords[i].gameObject);
            }
        }
        circleWords = null;
    }

    /// <summary>
    /// Coroutine that lays out the letter buttons. It holds rearrangeCircleWord true from the start
    /// to the end, which makes UpdateCircleWordSelect and RefreshCWLerp return early during the
    /// build. Challenge mode destroys and re-creates all buttons; normal mode reuses any existing
    /// array.
    /// </summary>
    public IEnumerator CircleWordBuilder()
    {
        if (GameCenter.challengeTimer)
        {
            DestroyCircleWords();
        }
        rearrangeCircleWord = true;
        yield return new WaitForSeconds(0.5f);
        if (openHiddenBookPanel)
        {
            yield return new WaitForSeconds(1);
        }
        if (GameCenter.challengeTimer)
        {
            // The round-start message and sound play only in the first two rounds, and only once
            // the challenge tutorial step is zero or below.
            if (roundTimerID <= 2 && cht_tutorial_step <= 0)
            {
                NewStepMessage("شروع نیمه اول");
                PlaySounds(GetAudioSource(), startChallengeAudio);
            }
        }
        if (challengeNewCard)
        {
            challengeNewCard = false;
            yield return new WaitForSeconds(0.4f);
        }

        // In challenge mode only the leading letters for the current round go on the circle;
        // normal mode uses the whole main word.
        string fakeWordText = GetchallengeTimerWords(mainWordText, roundTimerID);

        if (!GameCenter.challengeTimer)
        {
            fakeWordText = mainWordText;
        }

        char[] letters = GetWordLetters(fakeWordText);

        int len = fakeWordText.Length;

        // Six letters or fewer give steps of 60 degrees or more, so the radius stays 120 and the
        // parent scale is left as it is.
        float angleStep = (360.0f / len);
        int maxRadios = 120;
        if (angleStep < 60)
        {
            int radiusOffset = 0;
            float baseScale = 0.35f;
            if (len > 11) radiusOffset = 60;
            if (len > 6 && len < 10)
            {
                radiusOffset = -25;
                baseScale = 0.30f;
            }
            // Worked example: 8 letters gives 45 degrees, radiusOffset -25 and baseScale 0.30. That makes a
            // radius of 150 + 15 + 8 - 25 = 148 and a scale of 0.30 + 45/100 = 0.75. With 12
            // letters: 30 degrees, radiusOffset 60, a radius of 150 + 30 + 12 + 60 = 252, and a scale of
            // 0.35 + (30 - 10)/100 = 0.55. Lengths 10 and 11 use radiusOffset 0.
            maxRadios = 150 + Mathf.Abs((int)angleStep - 60) + len + radiusOffset;
            // radiusOffset / 6 is integer division: 60 subtracts 10 from the angle, while -25 and
            // 0 subtract nothing because of Mathf.Max.
            circleWordParent.localScale = new Vector3(baseScale + (angleStep - Mathf.Max(0, radiusOffset / 6)) / 100.0f, baseScale + (angleStep - Mathf.Max(0, radiusOffset / 6)) / 100.0f, 1);
        }

        // In normal mode the array survives between builds, and its length is set by the first
        // build that creates it.
        if (circleWords == null)
        {
            circleWords = new CircleWordScript[len];
        }

        for (int i = 0; i < len; i++)
        {
            // circleWordScript serves as a template. Its rotation, radius and letter are set
            // before Instantiate so that a new clone starts with them. Buttons that already exist
            // get the same three values copied onto them directly.
            circleWordScript.cardRotate = angleStep * i;
            circleWordScript.wordRadios = maxRadios;
            if (restartCircleWords)
            {
                // When restartCircleWords is set, each existing button is refreshed before it
                // receives its new letter.
                circleWords[i].RefreshButton();
            }
            circleWordScript.SetWord(letters[i].ToString());

            GameObject circleWordClone = null;
            if (circleWords[i] == null)
            {
                circleWordClone = Instantiate(circleWordScript.gameObject);
            }
            else
            {
                circleWords[i].cardRotate = circleWordScript.cardRotate;
                circleWords[i].wordRadios = circleWordScript.wordRadios;
                circleWords[i].SetWord(letters[i].ToString());
                circleWordClone = circleWords[i].gameObject;
            }
            
            // Each button is reparented under circleWordParent, given local scale one and zeroed
            // anchored position, and named with a one-based suffix. Rotation and radius are left
            // to CircleWordScript.
            circleWordClone.SetActive(true);
            circleWordClone.name = circleWordScript.gameObject.name + "_" + (i + 1);
            circleWordClone.GetComponent<RectTransform>().SetParent(circleWordParent);
            circleWordClone.transform.localScale = Vector3.one;
            circleWordClone.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, 0);

            circleWords[i] = circleWordClone.GetComponent<CircleWordScript>();
            // The buttons appear 0.175 s apart, so eight letters take about 1.4 s, plus the 0.5 s
            // waits before and after.
            yield return new WaitForSeconds(0.175f);
        }
        yield return new WaitForSeconds(0.5f);
        rearrangeCircleWord = false;
    }

    /// <summary>
    /// Reassigns letters on the buttons that already exist, for a shuffle. circleWords must already
    /// hold at least as many buttons as fakeWordText has letters. The sound plays at pitch 1 from
    /// the first button's AudioSource. This coroutine clears the rearrangeCircleWord flag that
    /// RefreshCWLerp set.
    /// </summary>
    public IEnumerator CircleWordBuilder_Fast(string fakeWordText)
    {
        char[] letters = GetWordLetters(fakeWordText);

        int len = fakeWordText.Length;

        AudioSource asu = circleWords[0].GetComponent<AudioSource>();
        AudioPitch(asu, 1);
        PlaySounds(asu, rearrangeAudio);

        for (int i = 0; i < len; i++)
        {
            circleWords[i].RefreshButton();
            circleWords[i].SetWord(letters[i].ToString());
            yield return new WaitForSeconds(0.06f);
        }
        yield return new WaitForSeconds(0.375f);
        rearrangeCircleWord = false;
    }

    /// <summary>
    /// Clip and volume are assigned even when game audio is off; Play runs only when it is on and
    /// restarts a clip that is already playing.
    /// </summary>
    public void PlaySounds(AudioSource aSource, AudioClip aClip)
    {
        aSource.clip = aClip;
        aSource.volume = 0.65f;
        if (GameCenter.Audio.gameAudio)
        {
            aSource.Play();
        }
    }

    /// <summary>
    /// Same as PlaySounds, except that Play is skipped while the source is already playing, so an
    /// ongoing sound is not restarted.
    /// </summary>
    public void PlayFullSounds(AudioSource aSource, AudioClip aClip)
    {
        aSource.clip = aClip;
        aSource.volume = 0.65f;
        if (GameCenter.Audio.gameAudio && !aSource.isPlaying)
        {
            aSource.Play();
        }
    }

    /// <summary>
    /// Pitch changes only when game audio is on, so the pitch set last while audio was on stays in
    /// place.
    /// </summary>
    public void AudioPitch(AudioSource aSource, float pitch)
    {
        if (GameCenter.Audio.gameAudio)
        {
            aSource.pitch = pitch;
        }
    }

    public void VolumeSounds(AudioSource aSource, float vol)
    {
        aSource.volume = vol;
    }

    /// <summary>
    /// While the left button is held, casts a 60-unit ray into circleLayer. circleSelectActive lets
    /// at most one letter be taken per hover. It turns true when a letter is added and false only
    /// once the ray hits nothing or hits a collider not tagged "Words", so the pointer must leave a
    /// letter before another can be taken.
    /// </summary>
    void UpdateCircleWordSelect()
    {
        if (openHiddenBookPanel || rearrangeCircleWord) return;
        if (Input.GetMouseButton(0))
        {
            startClickToWords = true;
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 60f, circleLayer))
            {
                if (hit.collider.tag == "Words")
                {
                    if (!circleSelectActive)
                    {
                        GameObject mainSelectButton = hit.collider.gameObject.GetComponent<Transfer>().trans_root;
                        if (mainSelectButton != circleWordSelect[circleSelectNumber])
                        {
                            // A letter not yet selected is stored in the next free slot of
                            // circleWordSelect. Its light is shown and its text is appended to
                            // mainWriteText.
                            if (!mainSelectButton.GetComponent<CircleWordScript>().selectWord)
                            {
                                circleWordSelect[circleSelectNumber] = mainSelectButton;
                                ++circleSelectNumber;
                                circleSelectActive = true;
                                CircleWordScript cWord = mainSelectButton.GetComponent<CircleWordScript>();
                                cWord.SelectButtonAnimation();
                                cWord.lightRoot.SetActive(true);
                                cWord.selectWord = true;
                                WriteWordUpdate(cWord.GetWord());
                            }
                            else
                            {
                                // Remove Line...
                                if (circleSelectNumber > 1)
                                {
                                    // Backtracking: hovering over the second-to-last selected
                                    // letter removes the last one. With A, B and C selected (count
                                    // 3), hovering B (slot 1 = 3 - 2) deselects C, drops its
                                    // letter, nulls slot 2, hides curve point 3 and leaves the
                                    // count at 2.
                                    if (mainSelectButton == circleWordSelect[circleSelectNumber - 2])
                                    {
                                        CircleWordScript cwPrevious = circleWordSelect[circleSelectNumber - 1].GetComponent<CircleWordScript>();
                                        cwPrevious.UnselectButton(true);
                                        DeleteWordUpdate();
                                        circleSelectActive = true;
                                        circleWordSelect[circleSelectNumber - 1] = null;
                                        pointCurve[circleSelectNumber].SetActive(false);
                                        circleSelectNumber--;
                                    }
                                }
                            }
                        }
                    }
                    curvedLine.SetActive(true);
                }
                else
                {
                    circleSelectActive = false;
                }
            }
            else
            {
                circleSelectActive = false;
            }
            // The connector object is moved to the ray's hit point on every held frame.
            connsx.transform.position = hit.point;
        }
        else
        {
            // Releasing the button submits the current selection.
            UnselectToCards();
        }

    }

    /// <summary>
    /// Scores the dragged word once per press; startClickToWords keeps repeated calls after a
    /// release from scoring again. The order is: strip spaces, check length, look up level words,
    /// then look up hidden words (normal mode) or special words (challenge mode), then reward, then
    /// reset the selection.
    /// </summary>
    public void UnselectToCards()
    {
        if (startClickToWords)
        {
            startClickToWords = false;
            bool match = false;
            bool hiddenWord = false;
            int score = 0;
            Vector3 loc = new Vector3(0, 0, 0);
            int foundWordIndex = -1;
            int selectHidden = -1;

            bool submitReject = false;
            bool checkExistWord = false;
            if (circleSelectNumber > 0)
            {
                CircleWordScript cw = circleWordSelect[0].GetComponent<CircleWordScript>();
                mainWriteText = mainWriteText.Replace(" ", string.Empty);
                // Words shorter than minLenNumber are rejected with a message, except single
                // letters, which skip the message and simply match nothing.
                if (mainWriteText.Length < minLenNumber && mainWriteText.Length > 1)
                {
                    AlarmMessage("باید بین " + minLenNumber + " تا " + maxLenNumber + " حرف وارد کنید!");
                    submitReject = true;
                }
                // startLetter is compared only in the challenge special-word loop. If the typed
                // text starts with ا, it becomes آ followed by the rest of the text.
                var startLetter = mainWriteText.Substring(0, 1);
                if (startLetter == "ا") startLetter = "آ" + mainWriteText.Substring(1);

                // Stored words have آ mapped to ا before comparing, so either stored form matches
                // typed text written with ا. The first entry not yet completed is marked, counted
                // and rewarded, and the loop breaks. An entry already found shows an alarm and
                // sets checkExistWord, but the loop continues, so a later uncompleted entry with
                // the same text can still match.
                for (int i = 0; i < chapterWords.levels[levelNumber - 1].words.Length; i++)
                {
                    if (!submitReject)
                    {
                        string getWord = chapterWords.levels[levelNumber - 1].words[i];
                        getWord = getWord.Replace("آ", "ا");
                        if (mainWriteText == getWord)
                        {
                            if (!wordCompleted[i])
                            {
                                allWordLines[i].WriteLine();
                                score = allWordLines[i].coinsStarsNumber;
                                if (score > 0)
                                {
                                    loc = allWordLines[i].totalWords[0].transform.position;
                                }
                                wordCompleted[i] = true;
                                wordCounterCompleted++;
                                match = true;
                                foundWordIndex = i;
                                break;
                            }
                            else
                            {
                                Debug.Log("In Kalame Ghablan peyda shode!");
                                AlarmMessage("این کلمه یکبار وارد شده!");
                                checkExistWord = true;
                            }
                        }
                    }
                }

                // Normal mode checks hidden words only when nothing matched and nothing was
                // rejected. A hit that GetUsingHiddenWords does not report as used records
                // selectHidden 0 and calls SaveHiddenWords.
                if ((!GameCenter.challengeTimer && !match) && (!submitReject && !checkExistWord))
                {
                    bool isHidden = CheckingHiddenWords(mainWriteText);
                    bool alreadyUsed = true;
                    Debug.Log(isHidden + " , " + mainWriteText);
                    if (isHidden)
                    {
                        alreadyUsed = GetUsingHiddenWords(mainWriteText);
                        if (!alreadyUsed)
                        {
                            string getWord = mainWriteText;
                            getWord = getWord.Replace("آ", "ا");
                            if (mainWriteText == getWord)
                            {
                                match = true;
                                hiddenWord = true;
                                selectHidden = 0;
                                mainWriteText = getWord;
                                SaveHiddenWords();
                            }
                        }
                        else
                        {
                            Debug.Log("In Kalame Makhfi Ghablan peyda shode!...[Old Hidden]");
                            AlarmMessage("این کلمه قبلا پیدا شده!");
                        }
                    }
                }

                // Challenge mode compares the special words, with آ mapped to ا, against either
                // the typed text or startLetter. On a hit, mainWriteText takes the stored form of
                // the word for display. An empty hiddenWordCompleted array gives the "already
                // found" alarm.
                if (GameCenter.challengeTimer && (!match) && (!submitReject && !checkExistWord))
                {
                    if (hiddenWordCompleted.Length > 0)
                    {
                        for (int i = 0; i < chapterWords.levels[levelNumber - 1].hiddenWord.Length; i++)
                        {
                            if (!submitReject)
                            {
                                string getWord = chapterWords.levels[levelNumber - 1].hiddenWord[i];
                                string getWordFix = getWord.Replace("آ", "ا");
                                if (mainWriteText == getWordFix || startLetter == getWordFix)
                                { // Its V.I.P Hidden...
                                    if (!hiddenWordCompleted[i])
                                    {
                                        hiddenWordCompleted[i] = true;
                                        match = true;
                                        hiddenWord = true;
                                        selectHidden = i;
                                        mainWriteText = getWord;
                                        break;
                                    }
                                    else
                                    {
                                        Debug.Log("In Kalame Vijeh Ghablan peyda shode!");
                                        AlarmMessage("این کلمه ویژه یکبار وارد شده!");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("In Kalame Makhfi Ghablan peyda shode!...[Old Hidden]");
                        AlarmMessage("این کلمه قبلا پیدا شده!");
                    }
                }
                // Runs after every non-empty release, whether the word matched or not.
                StartCoroutine(CheckingCompletedLevel());

                if (match)
                {
                    if (hiddenWord)
                    {
                        if (GameCenter.challengeTimer)
                        {
                            Debug.Log("***** ^_^ Awsome Find Special Word ^_^ *****");
                            StartCoroutine(SpecialWordUpdate(selectHidden));
                        }
                        else
                        {
                            Debug.Log("***** ^_^ Awsome Find Hidden Word ^_^ *****");
                            HiddenWordsUpdate(mainWriteText, selectHidden);
                        }
                    }
                    else
                    {
                        Debug.Log("***** ^_^ Awsome ^_^ *****");
                        AudioSource asu = GetAudioSource();
                        if (completedLevelNow)
                        {
                            PlaySounds(asu, skillSelectAudio);
                        }
                        else
                        {
                            PlaySounds(asu, guessSelectAudio);
                        }

                        // Pays 5 coins per coinsStarsNumber, for example 3 gives 15, spawned 4.5
                        // units to the right of the line's first letter. Nothing is paid when
                        // replaying previous levels. fakeLevel is stored under "fcx".
                        if (score > 0 && !previousLevels)
                        {
                            StartCoroutine(AddCoins((5 * score), (loc + new Vector3(4.5f, 0, 0)), new Vector3(1, 1, 1), false));
                            PlayerPrefs.SetInt("fcx", fakeLevel);
                        }

                        // Also called in challenge mode, where SaveNormalWordsFinding only updates
                        // the in-memory list.
                        SaveNormalWords(foundWordIndex);

                        if (GameCenter.challengeTimer)
                        {
                            mainAnswerChallengeHelpPanel.gameObject.SetActive(false);
                            mainAnswerChallengeHelpPanel.eventHidden[0].SetActive(false);
                            AddPoints(foundWordIndex);
                        }
                    }
                }
                else
                {
                    // Reject Writing
                    if (mainWriteText.Length > 1)
                    {
                        // The failure sound is limited to attempts of two or more letters, so a
                        // single tap on a letter stays silent.
                        PlaySounds(GetAudioSource(), faliedSelectAudio);
                    }
                }
            }

            // The reset runs after every release, matched or not: text cleared, count zeroed,
            // every slot unselected and nulled, curve points hidden and the line renderer emptied.
            WriteWordEmpty();
            circleSelectNumber = 0;
            circleSelectActive = false;
            for (int i = 0; i < circleWordSelect.Length; i++)
            {
                if (circleWordSelect[i])
                {
                    circleWordSelect[i].GetComponent<CircleWordScript>().UnselectButton(false);
                }
                circleWordSelect[i] = null;
            }
            // Once the level is complete, every circle button gets LeaveButton.
            if (completedLevelNow)
            {
                if (circleWords != null)
                {
                    for (int i = 0; i < circleWords.Length; i++)
                    {
                        circleWords[i].LeaveButton();
                    }
                }
            }
            for (int i = 0, n = pointCurve.Length; i < n; i++)
            {
                pointCurve[i].SetActive(false);
            }

            lineRender.SetVertexCount(0);
            curvedLine.SetActive(false);
            pitchEffect = 0;
        }
    }

    public void RefreshCircleWords()
    {
        RefreshCWLerp();
    }
    void RefreshCWLerp()
    {
        // Blocked while a build or shuffle is running and after the level is complete. Setting
        // rearrangeCircleWord here blocks input and further shuffles until CircleWordBuilder_Fast
        // clears it.
        if (rearrangeCircleWord || completedLevelNow) return;
        string tempText = GetchallengeTimerWords(mainWordText, roundTimerID);

        if (!GameCenter.challengeTimer)
        {
            tempText = mainWordText;
        }

        rearrangeCircleWord = true;
        // The result of RandomStringMain becomes the new letter order for the visible part of the
        // word.
        tempText = new ConsoleApplication.Program().RandomStringMain(tempText);

        // In challenge mode the letters held back for later rounds stay at the end. For "ABCDEFG"
        // in round 1, "ABCDE" is reordered and "FG" is appended unchanged.
        if (GameCenter.challengeTimer)
        {
            mainWordText = tempText + GetchallengeTimerEndWords(mainWordText, roundTimerID);
        }
        else
        {
            // Normal mode stores the new order under "stRand".
            mainWordText = tempText;
            UnityEngine.PlayerPrefs.SetString("stRand", mainWordText);
        }

        StartCoroutine(CircleWordBuilder_Fast(tempText));
    }

    /// <summary>
    /// "fnwp" records which level the saved list under "fnw" + level belongs to. A mismatch deletes
    /// the current level's key before loading. A missing key loads "{}", which leaves hw null, so
    /// normalWordAdd is left as it is. Challenge mode never loads.
    /// </summary>
    void LoadNormalWordsFinding()
    {
        if (GameCenter.challengeTimer) return;
        int savedLevel = UnityEngine.PlayerPrefs.GetInt("fnwp", 0);
        if (savedLevel != fakeLevel)
        {
            UnityEngine.PlayerPrefs.DeleteKey("fnw" + fakeLevel);
        }
        HiddenWord loadNormalWords = JsonUtility.FromJson<HiddenWord>(GameCenter.LoadGame("fnw" + fakeLevel, "{}"));
        if (loadNormalWords.hw == null) return;
        normalWordAdd.Clear();
        normalWordAdd = loadNormalWords.hw.ToList();
        Debug.Log("Loading Hidden Words.");
    }

    /// <summary>
    /// The id is always added to the in-memory list, but challenge mode returns before persisting.
    /// When the level changes, the previous level's key is deleted and "fnwp" is updated, so a new
    /// level's first save replaces the old stored list.
    /// </summary>
    void SaveNormalWordsFinding(int id)
    {
        normalWordAdd.Add(id);
        string json_hw = JsonUtility.ToJson(new HiddenWord { hw = normalWordAdd.ToArray() });
        if (GameCenter.challengeTimer) return;
        GameCenter.SaveGame("fnw" + fakeLevel, json_hw);
        int savedLevel = UnityEngine.PlayerPrefs.GetInt("fnwp", 0);
        if (savedLevel != fakeLevel)
        {
            GameCenter.DeleteKey("fnw" + savedLevel);
        }
        PlayerPrefs.SetInt("fnwp", fakeLevel);
        Debug.Log(json_hw);
    }

    /// <summary>
    /// Marks saved word indexes as completed. Indexes past the end of wordCompleted are removed,
    /// and i-- keeps the next item from being skipped: [1, 9, 2] with 5 words drops 9 and still
    /// marks 2.
    /// </summary>
    void DisplayNormalFindingWords()
    {
        LoadNormalWordsFinding();
        int maxLen = wordCompleted.Length - 1;
        for (int i = 0; i < normalWordAdd.Count; i++)
        {
            int pos = normalWordAdd[i];
            if (pos > maxLen)
            {
                Debug.Log("+++ Word is not found: " + pos);
                normalWordAdd.RemoveAt(i);
                i--;
            }
            else
            {
                wordCompleted[pos] = true;
            }
        }
    }

    void SaveNormalWords(int id)
    {
        SaveNormalWordsFinding(id);
    }

    /// <summary>
    /// Turning the alarm object off and on again makes it pass through its enable step even if it
    /// is already showing, before the new text is set.
    /// </summary>
    public void AlarmMessage(string text)
    {
        alreadyWordAlarm.gameObject.SetActive(false);
        alreadyWordAlarm.gameObject.SetActive(true);
        alreadyWordAlarm.SetText(text);
    }

    public void NewStepMessage(string text)
    {
        startStepAlarm.gameObject.SetActive(false);
        startStepAlarm.gameObject.SetActive(true);
        startStepAlarm.SetText(text);
    }

    /// <summary>
    /// Each selected letter is appended, and the text panel is shown.
    /// </summary>
    void WriteWordUpdate(string letter)
    {
        mainWriteText += letter;
        WriteWordText.text = mainWriteText;
        WriteWordRoot.SetActive(true);
    }

    /// <summary>
    /// Removes one trailing character, so mainWriteText must not be empty; the text colour goes
    /// back to white.
    /// </summary>
    void DeleteWordUpdate()
    {
        StopCoroutine("WriteWordEmpty");
        WriteWordText.color = Color.white;
        mainWriteText = mainWriteText.Substring(0, mainWriteText.Length - 1);
        WriteWordText.text = mainWriteText;
        WriteWordRoot.SetActive(true);
    }

    /// <summary>
    /// Clears the text and calls TextMaterial.ScaleUpdate before hiding the panel.
    /// </summary>
    void WriteWordEmpty()
    {
        mainWriteText = string.Empty;
        WriteWordText.text = mainWriteText;
        WriteWordRoot.GetComponent<TextMaterial>().ScaleUpdate();
        WriteWordRoot.SetActive(false);
    }

    /// <summary>
    /// Ids beyond pointCurve are ignored; the point is placed 5 units lower on z than main_pos.
    /// </summary>
    public void CurveLineUpdate(int id, Vector3 main_pos, bool act)
    {
        if (id >= pointCurve.Length) return;
        pointCurve[id].transform.position = main_pos + new Vector3(0, 0, -5);
        pointCurve[id].SetActive(act);
    }

    /// <summary>
    /// Places the curve point for the last selected letter at that letter's mainWord position.
    /// </summary>
    void UpdateConnectWordEffect()
    {
        if (circleSelectNumber > 0)
        {
            CircleWordScript prevWord = circleWordSelect[circleSelectNumber - 1].GetComponent<CircleWordScript>();
            CurveLineUpdate(circleSelectNumber - 1, prevWord.mainWord.transform.position, true);
        }
    }

    /// <summary>
    /// The hint price is 120 coins, cut by the offer percentage while the offer has not ended,
    /// using integer division. A count of 25 gives 120 * 75 / 100 = 90, and 33 gives 8040 / 100 =
    /// 80.
    /// </summary>
    public static int hintCoins
    {
        get
        {
            int coins = 120;
            if (offer_store != null)
            {
                if (!offer_store.endTime)
                {
                    coins = (coins * (100 - offer_store.count)) / 100;
                    return coins;
                }
            }
            return coins;
        }
    }

    /// <summary>
    /// Same pruning as DisplayNormalFindingWords, but checked against allWordLines. Each kept index
    /// calls SetDisplayConnectWord on its line.
    /// </summary>
    void DisplayGuessWords()
    {
        LoadGuessWord();
        int maxLen = allWordLines.Length - 1;
        for (int i = 0; i < guessWordList.Count; i++)
        {
            int pos = guessWordList[i];
            if (pos > maxLen)
            {
                Debug.Log("+++ Guess Word is not found: " + pos);
                guessWordList.RemoveAt(i);
                i--;
            }
            else
            {
                allWordLines[pos].SetDisplayConnectWord();
            }
        }
    }

    void LoadGuessWord()
    {
        if (GameCenter.challengeTimer) return;
        // The key joins chapter and level with a separator, so chapter 1 level 12 ("gwn1_12") and
        // chapter 11 level 2 ("gwn11_2") keep apart.
        HiddenWord loadNormalWords = JsonUtility.FromJson<HiddenWord>(GameCenter.LoadGame("gwn" + chapterNumber + "_" + levelNumber, "{}"));
        // A missing key loads "{}", leaving hw null and guessWordList unchanged.
        if (loadNormalWords.hw == null) return;
        guessWordList.Clear();
        guessWordList = loadNormalWords.hw.ToList();
        Debug.Log("Loading Hidden Words.");
    }

    /// <summary>
    /// The id is always added in memory; only normal mode persists it, under the chapter-and-level
    /// key used by LoadGuessWord.
    /// </summary>
    void SaveGuessWord(int id)
    {
        guessWordList.Add(id);
        string json_hw = JsonUtility.ToJson(new HiddenWord { hw = guessWordList.ToArray() });
        if (!GameCenter.challengeTimer) GameCenter.SaveGame("gwn" + chapterNumber + "_" + levelNumber, json_hw);
        Debug.Log(json_hw);
    }
}
