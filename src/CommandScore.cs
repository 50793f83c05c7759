/*
 * Ranks how well a typed abbreviation matches a term, returning a number from 0 to 1 where higher
 * is a better fuzzy match. The C# method writes a JavaScript scorer into its own compiled body and
 * then calls it, so all the scoring runs as JavaScript. The scorer walks the typed characters in
 * order and tries every later occurrence of each one in the term. It scores each choice by where
 * that occurrence lands: right after the previous match, after a space or hyphen, after
 * punctuation, or anywhere else. It keeps the best total and caches sub-results by position pair.
 */
using System;
using Tesserae;

namespace Mosaik
{
    public static class CommandScore
    {
		/// <summary>
		/// An empty userTyped scores 1 against an empty term and 0.99 against any other term. A
		/// term that lacks the typed characters in order, with no transposition to rescue it,
		/// scores 0. Searching compares lowercased copies in which every whitespace character and
		/// hyphen becomes a plain space. Case and gap checks look at the original characters.
		/// </summary>
		public static float Score(string term, string userTyped)
		{
			// Script.Write emits this text verbatim into the generated JavaScript of Score, so
			// these constants and functions are local to that function and are redefined on each
			// call. Worked example for term "bad" and typed "bd": b matches at index 0 and
			// continues from the start, so it is multiplied by 1. d is found at index 2 after
			// skipping "a", which is a plain character jump: 0.3 × 0.999 = 0.2997. For "bard" two
			// characters are skipped, giving 0.3 × 0.999² ≈ 0.2994, so "bad" ranks higher.
			H5.Script.Write(@"

    // The scores are arranged so that a continuous match of characters will
    // result in a total score of 1.
    //
    // The best case, this character is a match, and either this is the start
    // of the string, or the previous character was also a match.
    var SCORE_CONTINUE_MATCH = 1,

    // A new match at the start of a word scores better than a new match
    // elsewhere as it's more likely that the user will type the starts
    // of fragments.
    // NOTE: We score word jumps between spaces slightly higher than slashes, brackets
    // hyphens, etc.
    SCORE_SPACE_WORD_JUMP = 0.9,
    SCORE_NON_SPACE_WORD_JUMP = 0.8,

    // Any other match isn't ideal, but we include it for completeness.
    SCORE_CHARACTER_JUMP = 0.3,

    // If the user transposed two letters, it should be signficantly penalized.
    //
    // i.e. 'ouch' is more likely than 'curtain' when 'uc' is typed.
    SCORE_TRANSPOSITION = 0.1,

    // The goodness of a match should decay slightly with each missing
    // character.
    //
    // i.e. 'bad' is more likely than 'bard' when 'bd' is typed.
    //
    // This will not change the order of suggestions based on SCORE_* until
    // 100 characters are inserted between matches.
    PENALTY_SKIPPED = 0.999,

    // The goodness of an exact-case match should be higher than a
    // case-insensitive match by a small amount.
    //
    // i.e. 'HTML' is more likely than 'haml' when 'HM' is typed.
    //
    // This will not change the order of suggestions based on SCORE_* until
    // 1000 characters are inserted between matches.
    PENALTY_CASE_MISMATCH = 0.9999,

    // Match higher for letters closer to the beginning of the word
    PENALTY_DISTANCE_FROM_START = 0.9,

    // If the word has more characters than the user typed, it should
    // be penalised slightly.
    //
    // i.e. 'html' is more likely than 'html5' if I type 'html'.
    //
    // However, it may well be the case that there's a sensible secondary
    // ordering (like alphabetical) that it makes sense to rely on when
    // there are many prefix matches, so we don't make the penalty increase
    // with the number of tokens.
    PENALTY_NOT_COMPLETE = 0.99;

    var IS_GAP_REGEXP = /[\\\/_+.#'@\[\(\{&]/,
    COUNT_GAPS_REGEXP = /[\\\/_+.#'@\[\(\{&]/g,
    IS_SPACE_REGEXP = /[\s-]/,
    COUNT_SPACE_REGEXP = /[\s-]/g;

    function commandScoreInner(string, abbreviation, lowerString, lowerAbbreviation, stringIndex, abbreviationIndex, memoizedResults) {

        if (abbreviationIndex === abbreviation.length) {
            if (stringIndex === string.length) {
                return SCORE_CONTINUE_MATCH;

            }
            return PENALTY_NOT_COMPLETE;
        }

        var memoizeKey = `${stringIndex},${abbreviationIndex}`;
        if (memoizedResults[memoizeKey] !== undefined) {
            return memoizedResults[memoizeKey];
        }

        var abbreviationChar = lowerAbbreviation.charAt(abbreviationIndex);
        var index = lowerString.indexOf(abbreviationChar, stringIndex);
        var highScore = 0;

        var score, transposedScore, wordBreaks, spaceBreaks;

        while (index >= 0) {

            score = commandScoreInner(string, abbreviation, lowerString, lowerAbbreviation, index + 1, abbreviationIndex + 1, memoizedResults);
            if (score > highScore) {
                if (index === stringIndex) {
                    score *= SCORE_CONTINUE_MATCH;
                } else if (IS_GAP_REGEXP.test(string.charAt(index - 1))) {
                    score *= SCORE_NON_SPACE_WORD_JUMP;
                    wordBreaks = string.slice(stringIndex, index - 1).match(COUNT_GAPS_REGEXP);
                  if (wordBreaks && stringIndex > 0) {
                    score *= Math.pow(PENALTY_SKIPPED, wordBreaks.length);
                  }
                } else if (IS_SPACE_REGEXP.test(string.charAt(index - 1))) {
                  score *= SCORE_SPACE_WORD_JUMP;
                  spaceBreaks = string.slice(stringIndex, index - 1).match(COUNT_SPACE_REGEXP);
                  if (spaceBreaks && stringIndex > 0) {
                    score *= Math.pow(PENALTY_SKIPPED, spaceBreaks.length);
                  }
                } else {
                    score *= SCORE_CHARACTER_JUMP;
                    if (stringIndex > 0) {
                        score *= Math.pow(PENALTY_SKIPPED, index - stringIndex);
                    }
                }

                if (string.charAt(index) !== abbreviation.charAt(abbreviationIndex)) {
                    score *= PENALTY_CASE_MISMATCH;
                }

            }

            if (score < SCORE_TRANSPOSITION &&
                    (lowerString.charAt(index - 1) === lowerAbbreviation.charAt(abbreviationIndex + 1)) ||
                    lowerAbbreviation.charAt(abbreviationIndex + 1) === lowerAbbreviation.charAt(abbreviationIndex) // allow duplicate letters. Ref #7428
                    && lowerString.charAt(index - 1) !== lowerAbbreviation.charAt(abbreviationIndex)) {

                transposedScore = commandScoreInner(string, abbreviation, lowerString, lowerAbbreviation, index + 1, abbreviationIndex + 2, memoizedResults);

                if (transposedScore * SCORE_TRANSPOSITION > score) {
                    score = transposedScore * SCORE_TRANSPOSITION;
                }
            }

            if (score > highScore) {
                highScore = score;
            }

            index = lowerString.indexOf(abbreviationChar, index + 1);
        }

        memoizedResults[memoizeKey] = highScore;
        return highScore;
    }

    function formatInput (string) {
      // convert all valid space characters to space so they match each other
      return string.toLowerCase().replace(COUNT_SPACE_REGEXP, ' ')
    }
");
			
			// The first two arguments keep the original casing for the case and gap checks, and
			// the next two are the normalised copies used for searching. Scanning starts at
			// position 0 of both strings. A fresh empty object serves as the memo table, so cached
			// "stringIndex,abbreviationIndex" results never carry over between calls.
			return H5.Script.Write<float>("commandScoreInner({0}, {1}, formatInput({0}), formatInput({1}), 0, 0, {})", term, userTyped);
		}
    }
}
