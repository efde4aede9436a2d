/*
 * Lists highlighter tool choices: none, three highlight colours and four eraser kinds, numbered
 * zero to seven.
 */
namespace MapHelpers
{
    public enum HighlighterToolType
    {
        None = 0,
        HighlightYellow = 1,
        HighlightGreen = 2,
        HighlightBlue = 3,
        EraserEntire = 4,
        EraserSmall = 5,
        EraserMedium = 6,
        EraserLarge = 7
    }//..enum
}
