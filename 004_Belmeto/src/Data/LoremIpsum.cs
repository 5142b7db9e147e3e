using System;
using System.Collections.Generic;
using System.Text;

namespace Belmeto.Data
{
    /// <summary>
    /// Placeholder text generator. The fixed seed gives the same sequence on each process start,
    /// but the shared Random is not thread-safe.
    /// </summary>
    public class LoremIpsum
    {
        private static readonly Random Rand;
        private static readonly string[] WordList;
        private static readonly string Words;

        // Static ctor
        static LoremIpsum()
        {
            Rand = new Random(1234);

            // List of words. We’ll just link them together.
            Words = "lorem ipsum dolor sit amet consectetur adipiscing elit in facilisis at justo sed dapibus curabitur sem arcu pharetra luctus condimentum orci aliquam non purus mauris etiam neque nulla bibendum tincidunt eu ut ligula fusce augue vivamus dictum vel varius tortor nec nibh cursus odio sodales elementum est porttitor nisi imperdiet nunc dignissim blandit quisque scelerisque ante ac tristique urna maximus turpis et consequat pellentesque nisl leo aenean hendrerit lacus risus iaculis quis vulputate ex interdum mi a dui vestibulum eros phasellus vitae maecenas feugiat donec metus fringilla nullam tellus auctor erat commodo eget tempus cras accumsan semper enim aliquet velit ultricies pulvinar lectus ullamcorper posuere euismod hac habitasse platea dictumst habitant morbi senectus netus malesuada fames egestas laoreet nam magna molestie faucibus id sapien congueconvallis suscipit cum sociis natoque penatibus magnis dis parturient montes nascetur ridiculus mus duis rutrum mollis vehicula lobortis ornare mattis suspendisse ultrices quam libero efficitur felis sagittis massa placerat tempor gravida fermentum eleifend praesent venenatis class aptent taciti sociosqu ad litora torquent per conubia nostra inceptos himenaeos finibus volutpat viverra sollicitudin rhoncus porta lacinia primis cubilia curae pretium facilisi proin integer diam potenti";
            // Split on single spaces, so every word in the list has equal chance.
            WordList = Words.Split(' ');
        }

        #region Generates arbitrary text
        /// <summary>
        /// Generate some paragraphs of Lorem Ipsum text.
        /// </summary>
        /// <param name="minWords">Minimum words per sentence</param>
        /// <param name="maxWords">Maximum number of words per sentence</param>
        /// <param name="minSentences">Minimum number of sentences in each paragraph</param>
        /// <param name="maxSentences">Maximum number of sentences in each paragraph</param>
        /// <param name="numParagraphs">Number of paragraphs to generate</param>
        public static string Generate(int minWords, int maxWords, int minSentences, int maxSentences, int numParagraphs)
        {
            var result = new StringBuilder();

            for (int p = 0; p < numParagraphs; p++)
            {
                // Determine number of sentences
                int sentences = Rand.Next(minSentences, maxSentences + 1);

                // Each sentence is followed by ". " and each paragraph ends with a line break, so
                // text ends in ". " plus a newline.
                foreach (var sentence in GenerateSentences(minWords, maxWords, sentences))
                {
                    result.Append(sentence);
                    result.Append(". ");
                }
                result.AppendLine();
            }

            return result.ToString();
        }

        /// <summary>
        /// Generate a sentence of lorem ipsum text.
        /// </summary>
        /// <param name="minWords">The minimum number of words in the sentence.</param>
        /// <param name="maxWords">The maximum number of words.</param>
        public static string GenerateSentence(int minWords, int maxWords)
        {
            var result = new StringBuilder();

            int words = Rand.Next(minWords, maxWords + 1);
            for (int w = 0; w < words; w++)
            {
                if (w > 0) { result.Append(" "); }
                result.Append(WordList[Rand.Next(WordList.Length)]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Generate a number of lorem ipsum sentences.
        /// </summary>
        /// <param name="minWords">The minimum number of words in each sentence.</param>
        /// <param name="maxWords">The maximum number of words in each sentence.</param>
        /// <param name="sentences">The number of sentences to generate.</param>
        /// <returns></returns>
        public static List<string> GenerateSentences(int minWords, int maxWords, int sentences)
        {
            var result = new List<string>();
            for (int i = 0; i < sentences; i++)
            {
                result.Add(GenerateSentence(minWords, maxWords));
            }
            return result;
        }
        #endregion
    }
}
