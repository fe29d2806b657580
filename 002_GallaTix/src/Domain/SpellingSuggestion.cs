using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using WebService = GallaTix.Domain.WebService;

namespace GallaTix.Domain
{

    /// <summary>
    /// Equality and hashing compare Text only, ignoring Html, AutoCorrect and weight.
    /// </summary>
    public class SpellingSuggestion : IEqualityComparer<SpellingSuggestion>, IWeightable
    {
        /// <summary>
        /// Creates a spelling suggestion.
        /// </summary>
        /// <param name="weight">The weight of the spelling suggestion, that is, how important it is to display this spelling suggestion.</param>
        public SpellingSuggestion(int weight)
        {
            (this as IWeightable).Weight = weight;
        }

        public SpellingSuggestion() { }

        public string Html { get; set; }

        public bool AutoCorrect { get; set; }

        public string Text { get; set; }

        int IWeightable.Weight { get; set; }

        internal static IList<SpellingSuggestion> Create(WebService.Spell[] spells, bool userQueryProvided)
        {
            // No spelling check without a user query
            if (!userQueryProvided)
            {
                // Any suggestions the engine returned are dropped when no user query was given.
                return new List<SpellingSuggestion>();
            }

            spells = spells ?? new WebService.Spell[] { };
            // Every suggestion is given weight 1.
            return spells.ToList().ConvertAll(x => Create(x, 1));
        }

        /// <summary>
        /// Compare to suggestions based on Text.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(SpellingSuggestion x, SpellingSuggestion y)
        {
            // Either argument being null throws rather than returning false.
            return x.Text == y.Text;
        }

        /// <summary>
        /// Get hashcode for suggested text.
        /// </summary>
        /// <param name="spellingSuggestion"></param>
        /// <returns></returns>
        public int GetHashCode(SpellingSuggestion spellingSuggestion)
        {
            return spellingSuggestion.Text.GetHashCode();
        }

        /// <summary>
        /// Create a spelling suggestion.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        private static SpellingSuggestion Create(WebService.Spell input, int weight)
        {
            // Trim throws if the service returns a null spell or htmlspell.
            var suggestion = new SpellingSuggestion()
            {
                Text = input.spell.Trim(),
                AutoCorrect = input.autoCorrect,
                Html = input.htmlspell.Trim(),
            };
            (suggestion as IWeightable).Weight = weight;
            return suggestion;
        }
    }
}
