/*
 * Holds one search or browse hit: the found object, how it was found, its display text and its
 * score, which SearchHelper.CompareResults uses to order result lists.
 */
using Brevity;

namespace PelteMex.LWData
{
    public class SearchResult
    {
        public object ResultObject { get; set; }
        public Sense ResultSense { get; set; }
        public Brevity.Lexeme ResultLexeme { get; set; }
        public SearchResultType ResultType { get; set; }
        public ResultOriginEnum ResultOrigin { get; set; }
        public double MatchScore { get; set; }
        public string BestString { get; set; }
        public string ID { get; set; }
        public Symbol ForceSymbol { get; set; }

        /// <summary>
        /// Only name and content matches are ranked by MatchScore in CompareResults; other origins
        /// fall back to text order.
        /// </summary>
        public bool UsesMatchScore
        {
            get
            {
                if (ResultOrigin == ResultOriginEnum.NameMatch || ResultOrigin == ResultOriginEnum.ContentMatch)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Null when the result object isn't a Symbol.
        /// </summary>
        public Symbol ResultSymbol
        {
            get
            {
                Symbol resultObject = ResultObject as Symbol;
                return resultObject;
            }
        }

        public Parteme ResultParteme
        {
            get
            {
                if (ResultLexeme != null)
                    return ResultLexeme.ParentParteme;
                return null;
            }
        }

        /// <summary>
        /// Leaves BestString and ID null and ResultOrigin at its default value.
        /// </summary>
        public SearchResult(object resultObject, SearchResultType resultType)
            : this(resultObject, resultType, null, null)
        {
        }

        public SearchResult(object resultObject, SearchResultType resultType, ResultOriginEnum resultOrigin)
            : this(resultObject, resultType)
        {
            ResultOrigin = resultOrigin;
        }

        public SearchResult(object resultObject, SearchResultType resultType, string bestString)
            : this(resultObject, resultType, bestString, null)
        {
        }

        public SearchResult(object resultObject, SearchResultType resultType, string bestString, string id)
        {
            ResultObject = resultObject;
            ResultType = resultType;
            BestString = bestString;
            ID = id;
        }
    }
}
