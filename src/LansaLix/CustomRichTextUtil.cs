/*
 * Finds custom animation tags in a string, strips them out, and starts per-character tweens on a
 * TextMeshPro label for the text they wrapped. Parse loops over each registered tag name. For
 * every opening/closing pair it removes both tags and reads an optional "=name" argument into the
 * shared AdditionalParams. It then passes the span to a handler in two forms: positions in the
 * string that still holds other markup, and positions in fully tag-free text. AnimateText picks
 * the animation by that name, and each animation tweens letter indices from the tag-free form and
 * returns the content unchanged.
 */
using System;
using System.Collections.Generic;
using CharTween;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LansaLix
{
    public static class CustomRichTextUtil
    {
        /// <summary>
        /// Handlers return the string that Parse keeps working on, so the tags already removed must
        /// stay removed or the parse loop would not end.
        /// </summary>
        private delegate string RichTextHandler(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams);

        /// <summary>
        /// Describes one tagged span: content is the whole current string, and startIndex and
        /// length give the span's position inside it.
        /// </summary>
        public class RichTextParams
        {
            public string content;
            public int startIndex;
            public int length;
        }

        /// <summary>
        /// Shared by all handlers during one Parse call; Parse writes optionalArgument and the
        /// animations read textLabel.
        /// </summary>
        public class AdditionalParams
        {
            public TextMeshProUGUI textLabel;
            /// <summary>
            /// Set only when an opening tag has '=', and never cleared, so a tag without '=' reuses
            /// the previous value.
            /// </summary>
            public string optionalArgument;
        }

        // Maps <text> tags to handler functions
        private static Dictionary<string, RichTextHandler> _richTextHandlers = new Dictionary<string, RichTextHandler>
        {
            { "anim", AnimateText },
            { "animate", AnimateText }
        };

        // Maps animation names to handler functions
        private static Dictionary<string, RichTextHandler> _animationHandlers = new Dictionary<string, RichTextHandler>
        {
            { "shake", Animation_Shake },
            { "grow", Animation_GrowIn },
            { "wave", Animation_Wave },

            { "c1", Animation_Class1 },
            { "c2", Animation_Class2 },
            { "c3", Animation_Class3 },
            { "c4", Animation_Class4 },
            { "c5", Animation_Class5 },

            { "divine", Animation_Divine },
            { "divinechatter", Animation_DivineChatter },
        };

        /// <summary>
        /// For example, "Hi &lt;anim=shake&gt;there&lt;/anim&gt;!" becomes "Hi there!", and the
        /// shake handler gets start 3 and length 5 in both forms.
        /// </summary>
        public static string Parse(string inputString, AdditionalParams additionalParams)
        {
            // Iterate all rich text handler tags
            // (1) Extract tag from the input string
            // (2) Parse arguments in the tag
            // (3) Once tag is matched with an opening and closing tag, trim the tags and invoke the registered handler, passing the content and its details

            // This code will run til no tags are found

            foreach (var handlerTag in _richTextHandlers.Keys)
            {
                // Matching is by prefix, so "<anim" also finds "<animate" tags and "</anim" also
                // finds "</animate".
                var openingTag = "<" + handlerTag;
                var closingTag = "</" + handlerTag;

                // While we keep encountering matching tags present in the input string, preform the string replacement
                while (inputString.Contains(openingTag) && inputString.Contains(closingTag))
                {
                    // Remove the tags
                    var openingTagIndex = inputString.IndexOf(openingTag);
                    // Slices from the tag start through the first '>' after it, e.g.
                    // "<anim=shake>" of length 12.
                    var openingTextWithTag = inputString.Substring(openingTagIndex, inputString.Substring(openingTagIndex).IndexOf(">") + 1);

                    var indexOfEquals = openingTextWithTag.IndexOf("=");

                    // Check if the opening tag includes an '=' sign
                    // Typically, this is an optional parameter like the name of an animation
                    // Can be used to stack muliple animations
                    if (indexOfEquals != -1)
                    {
                        // Skips the '=' and the closing '>': for "<anim=shake>", 12 - 5 - 2 = 5,
                        // so Substring(6, 5) gives "shake".
                        var lenghtOfString = openingTextWithTag.Length - indexOfEquals - 2;

                        additionalParams.optionalArgument = openingTextWithTag.Substring(indexOfEquals + 1, lenghtOfString);
                    }

                    // The opening tag goes before the closing one is looked up, so closingTagIndex
                    // is measured in the already shortened string.
                    inputString = inputString.Remove(openingTagIndex, openingTextWithTag.Length);

                    var closingTagIndex = inputString.IndexOf(closingTag);
                    // Removes the closing tag up to its '>', leaving the wrapped text between the
                    // two former tag positions.
                    inputString = inputString.Remove(closingTagIndex, inputString.Substring(closingTagIndex).IndexOf(">") + 1);

                    // Construct the RichTextParams
                    var paramsWithTagsRemoved = new RichTextParams();
                    paramsWithTagsRemoved.content = inputString;
                    paramsWithTagsRemoved.startIndex = openingTagIndex;
                    // Both indices are in the same shortened string, so in the example 8 - 3 = 5
                    // characters.
                    paramsWithTagsRemoved.length = closingTagIndex - openingTagIndex; // Effectively the length

                    // Get the raw text minus any remaining tags
                    var theStringMinusTags = System.Text.RegularExpressions.Regex.Replace(inputString.Substring(paramsWithTagsRemoved.startIndex, paramsWithTagsRemoved.length), "<.*?>", string.Empty);
                    // Also strips ordinary TextMeshPro markup such as colour tags, so the result
                    // matches what the label shows as characters.
                    var theParsedStringWithTagsRemoved = System.Text.RegularExpressions.Regex.Replace(inputString, "<.*?>", string.Empty);

                    // Construct the same RichTextParams but with any extraneous tags removed
                    // Used to trim the animation to the area requested by the writer
                        var trimmedParams = new RichTextParams();
                        trimmedParams.content = theParsedStringWithTagsRemoved;
                        // The start is the tag-free length of the text before the span. Empty
                        // content gives length 0, so no letters are animated.
                        trimmedParams.startIndex = System.Text.RegularExpressions.Regex.Replace(inputString.Substring(0, paramsWithTagsRemoved.startIndex), "<.*?>", string.Empty).Length;
                        // In the example "there" has no inner tags, so the length stays 5; a span
                        // holding "<b>there</b>" would still give 5.
                        trimmedParams.length = theStringMinusTags.Length;

                    // Each pass removes one pair of tags before this call, which is what lets the
                    // while loop finish.
                    inputString = _richTextHandlers[handlerTag].Invoke(paramsWithTagsRemoved, trimmedParams, additionalParams);
                }
            }

            // The result has every custom tag removed but keeps all other markup.
            return inputString;
        }

        #region Handlers

        private static string AnimateText(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            // A missing or unknown animation name falls through and returns the content unchanged,
            // with no tween started.
            if (additionalParams.optionalArgument != null && _animationHandlers.ContainsKey(additionalParams.optionalArgument))
            {
                return _animationHandlers[additionalParams.optionalArgument].Invoke(inputContent, trimmedContent, additionalParams);
            }

            return inputContent.content;
        }

        #endregion

        private static string Animation_Shake(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            // This is the end index, not a count: start 3 and length 5 give indices 3 to 7.
            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                // Each letter shakes on its own loop that never ends, with no stagger.
                charTweenHelper.DOShakePosition(i, 1, 2.5f, 50).SetLoops(-1);
            }

            return inputContent.content;
        }

        private static string Animation_GrowIn(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var sequentialAnimation = DOTween.Sequence();

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                // Spreads start times over 0 to 1 second, dividing by length plus 1: five letters
                // start at 0, 0.17, 0.33, 0.5 and 0.67 seconds.
                var perLetterDelay = Mathf.Lerp(0f, 1f, (i - trimmedContent.startIndex) / (letterCount - trimmedContent.startIndex + 1f));

                var currentAnimation = DOTween.Sequence();
                // Each letter lifts 0.1 while fading and scaling in from zero over 0.5 seconds,
                // then drops back to 0 with a bounce.
                currentAnimation
                    .Append(charTweenHelper.DOLocalMoveY(i, 0.1f, 0.1f).SetEase(Ease.InOutCubic))
                    .Join(charTweenHelper.DOFade(i, 0f, 0.5f).From())
                    .Join(charTweenHelper.DOScale(i, 0f, 0.5f).From().SetEase(Ease.OutBack, 5f))
                    .Append(charTweenHelper.DOLocalMoveY(i, 0, 0.5f).SetEase(Ease.OutBounce));

                // Every letter goes into one shared timeline at its own offset, so the stagger
                // lives in a single sequence.
                sequentialAnimation.Insert(perLetterDelay, currentAnimation);

                // With yoyo loops the whole timeline plays forward and then backward, over and
                // over.
                sequentialAnimation.SetLoops(-1, LoopType.Yoyo);

                charTweenHelper.MonitorSequence(sequentialAnimation);
            }

            return inputContent.content;
        }

        private static string Animation_Wave(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                var amplitude = 3f;
                var perCharacterDelay = 0.3f;

                // Same 0-to-1-second stagger as the grow animation: for five letters the fourth
                // starts at 0.5 seconds.
                var perLetterDelay = Mathf.Lerp(0f, 1f, (i - trimmedContent.startIndex) / (letterCount - trimmedContent.startIndex + 1f));

                var currentAnimation = DOTween.Sequence();
                // Four 0.3-second steps move the letter up 3, back to 0, down 3 and back, giving a
                // 1.2-second repeating cycle.
                currentAnimation
                    .Append(charTweenHelper.DOAnchorPosY(i, amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, -1f * amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                        .SetLoops(int.MaxValue, LoopType.Restart);

                // The leading interval delays each letter's loop, which produces the travelling
                // wave.
                var sequence = DOTween.Sequence();
                sequence
                    .AppendInterval(perLetterDelay)
                    .Append(currentAnimation);

                charTweenHelper.MonitorSequence(sequence);
            }

            return inputContent.content;
        }

        private static string Animation_Class1(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                charTweenHelper.DOShakePosition(i, 1, 2.5f, 50).SetLoops(-1);
                // Adds a red colour pulse that goes back and forth every 0.5 seconds on top of the
                // shake.
                charTweenHelper.DOColor(i, Color.red, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }

            return inputContent.content;
        }
        private static string Animation_Class2(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                var amplitude = 3f;
                var perCharacterDelay = 0.3f;

                // Same stagger as the wave; it offsets both the movement and the colour.
                var perLetterDelay = Mathf.Lerp(0f, 1f, (i - trimmedContent.startIndex) / (letterCount - trimmedContent.startIndex + 1f));

                var currentAnimation = DOTween.Sequence();
                currentAnimation
                    .Append(charTweenHelper.DOAnchorPosY(i, amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, -1f * amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                        .SetLoops(int.MaxValue, LoopType.Restart);

                var sequence = DOTween.Sequence();
                sequence
                    .AppendInterval(perLetterDelay)
                    .Append(currentAnimation);

                // Green pulse that goes back and forth every 0.5 seconds, looping without end.
                var tween = charTweenHelper.DOColor(i, Color.green, 0.5f)
                    .SetLoops(-1, LoopType.Yoyo);

                // Jumps the colour tween ahead by the letter's delay, so the pulse phase shifts
                // along the word; the third of five letters starts 0.33 seconds in.
                tween.fullPosition = perLetterDelay;

                charTweenHelper.MonitorSequence(sequence);
            }

            return inputContent.content;
        }
        private static string Animation_Class3(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                var amplitude = 3f;
                var perCharacterDelay = 0.3f;

                var currentAnimation = DOTween.Sequence();
                // The same vertical wave as before, but with no per-letter delay, so all letters
                // move together.
                currentAnimation
                    .Append(charTweenHelper.DOAnchorPosY(i, amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, -1f * amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosY(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                        .SetLoops(int.MaxValue, LoopType.Restart);

                // A blue colour tween of 1 second that restarts on each loop.
                charTweenHelper.DOColor(i, Color.blue, 1).SetLoops(-1);

                charTweenHelper.MonitorSequence(currentAnimation);
            }

            return inputContent.content;
        }
        private static string Animation_Class4(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                // Each letter follows a looping circular path with linear easing, alongside a
                // 2.5-second magenta colour loop.
                charTweenHelper.DOCircle(i, 2f, 2.5f, 8, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear)
                    .SetLoops(-1);
                charTweenHelper.DOColor(i, Color.magenta, 2.5f).SetLoops(-1);
            }

            return inputContent.content;
        }
        private static string Animation_Class5(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                var amplitude = 3f;
                var perCharacterDelay = 0.3f;

                var currentAnimation = DOTween.Sequence();
                // A horizontal version of the wave: 3 units right, back, 3 left and back, in
                // 0.3-second steps.
                currentAnimation
                    .Append(charTweenHelper.DOAnchorPosX(i, amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosX(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                    .Append(charTweenHelper.DOAnchorPosX(i, -1f * amplitude, perCharacterDelay).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOAnchorPosX(i, 0, perCharacterDelay).SetEase(Ease.InSine))
                        .SetLoops(int.MaxValue, LoopType.Restart);

                // A black colour tween of 1 second, restarting on each loop.
                charTweenHelper.DOColor(i, Color.black, 1).SetLoops(-1);

                charTweenHelper.MonitorSequence(currentAnimation);
            }

            return inputContent.content;
        }

        // A looping scale and colour pulse, staggered per letter
        private static string Animation_Divine(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
            var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

            var letterCount = trimmedContent.startIndex + trimmedContent.length;
            for (var i = trimmedContent.startIndex; i < letterCount; i++)
            {
                // Spreads start times over 0 to 50 seconds: five letters start at 0, 8.3, 16.7, 25
                // and 33.3 seconds.
                var perLetterDelay = Mathf.Lerp(0f, 50f, (i - trimmedContent.startIndex) / (letterCount - trimmedContent.startIndex + 1f));

                var currentAnimation = DOTween.Sequence();
                // One cycle lasts 10 seconds. The first step takes 1 second, because the
                // 0.5-second yellow runs inside the 1-second scale-up. The second takes 3 seconds,
                // because the 3-second white outlasts the 1-second scale-down. Then comes a
                // 6-second pause.
                currentAnimation
                    .Append(charTweenHelper.DOScale(i, 1.2f, 1f).SetEase(Ease.OutSine))
                    .Join(charTweenHelper.DOColor(i, Color.yellow, 0.5f).SetEase(Ease.OutSine))
                    .Append(charTweenHelper.DOScale(i, 1f, 1f).SetEase(Ease.InSine))
                    .Join(charTweenHelper.DOColor(i, Color.white, 3f).SetEase(Ease.OutSine))
                    .AppendInterval(6f)
                    .SetLoops(int.MaxValue, LoopType.Restart);

                var sequence = DOTween.Sequence();
                sequence
                    .AppendInterval(perLetterDelay)
                    .Append(currentAnimation);

                charTweenHelper.MonitorSequence(currentAnimation);

                charTweenHelper.MonitorSequence(sequence);
            }

            return inputContent.content;
        }

        // CHATTER
        private static string Animation_DivineChatter(RichTextParams inputContent, RichTextParams trimmedContent, AdditionalParams additionalParams)
        {
                var charTweenHelper = CharTweenerUtility.GetCharTweenerUGUI(additionalParams.textLabel);

                var letterCount = trimmedContent.startIndex + trimmedContent.length;
                // The value returned for the tag-free text sets how wide the stagger spreads.
                float chatter_delay = ChatterExpression.GetChatterDelay(trimmedContent.content);

                for (var i = trimmedContent.startIndex; i < letterCount; i++)
                {
                    // The spread runs up to the chatter delay divided by 1.5; with a delay of 3,
                    // five letters start at 0, 0.33, 0.67, 1 and 1.33 seconds.
                    var perLetterDelay = Mathf.Lerp(0f, chatter_delay / 1.5f, (i - trimmedContent.startIndex) / (letterCount - trimmedContent.startIndex + 1f));

                    var currentAnimation = DOTween.Sequence();
                    // Plays once without looping and takes 2.5 seconds: 0.5 seconds of scale-up
                    // with yellow, then 2 seconds of scale-down while white takes 0.75 seconds.
                    currentAnimation
                        .Append(charTweenHelper.DOScale(i, 1.2f, 0.5f).SetEase(Ease.OutSine))
                        .Join(charTweenHelper.DOColor(i, Color.yellow, 0.5f).SetEase(Ease.OutSine))
                        .Append(charTweenHelper.DOScale(i, 1f, 2f).SetEase(Ease.InSine))
                        .Join(charTweenHelper.DOColor(i, Color.white, 0.75f).SetEase(Ease.OutSine));

                    var sequentialAnimation = DOTween.Sequence();
                    sequentialAnimation.AppendInterval(perLetterDelay).Append(currentAnimation);

                    charTweenHelper.MonitorSequence(currentAnimation);

                    charTweenHelper.MonitorSequence(sequentialAnimation);
                }

                return inputContent.content;
        }
    }
}
