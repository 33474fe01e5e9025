using Xunit;

namespace TORBEVIA.Client.Tests
{
    public class AuthTests
    {
        /// <summary>
        /// As the shell line shows, the salt comes from "ecila", that is "Alice" lowercased and
        /// reversed.
        /// </summary>
        [Fact]
        public void ComputeProofHashesThePasswordWithTheUserSaltAndTheChallenge()
        {
            // Worked out with the shell's sha1sum:
            // s=$(printf '%s' ecila | sha1sum | cut -d' ' -f1); h0=$(printf '%s' "secret$s" | sha1sum | cut -d' ' -f1); printf '%s' "${h0}abc123" | sha1sum
            Assert.Equal("1373f829321cf57dd3e8ef4f79bc33c738c80c69", Auth.ComputeProof("Alice", "secret", "abc123"));
        }
    }
}
