/*
 * Runs the plug-in assembly that holds Commands through the host's CommandLine on scripted replies
 * and checks what it writes. Run joins the replies with newlines so each answers the next prompt.
 * Drawing keeps only the entities listed once the input runs out.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;

// The host's Application is static, so sessions must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClipDetail.Tests
{
    public class SessionTests
    {
        private static string Run(params string[] lines)
        {
            StringWriter output = new StringWriter();
            CommandLine.Run(typeof(Commands).Assembly, new StringReader(string.Join("\n", lines)), output);
            return output.ToString();
        }

        private static string[] Drawing(params string[] lines)
        {
            string output = Run(lines);
            // The last "Command: " is the prompt where input ended; after it come an echoed empty
            // line, which RemoveEmptyEntries drops, and then the entity lines.
            return output.Substring(output.LastIndexOf("Command: ") + "Command: ".Length).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void LoadMessageIsWrittenOnce()
        {
            string output = Run("LINE", "0,0", "1,1", "LINE", "1,1", "2,0");

            // Split gives one more piece than there are matches, so 2 means the message appeared
            // exactly once over two command runs.
            Assert.Equal(2, output.Split("ClipDetailView loaded.").Length);
        }

        [Fact]
        public void DetailCopiesTheInsideOfTheCircleScaledToTheInsertionPoint()
        {
            // The radius 2 circle at 5,0 cuts 0,0 to 10,0 at 3,0 and 7,0, which scale by 2 about
            // 5,0 and move to 20,20 as 16,20 and 24,20. The line at y 0.5 lies wholly inside, and
            // 6.8,1.8 to 7,2 lies about 2.55 from the center, so it is dropped.
            string[] drawing = Drawing(
                "LINE", "0,0", "10,0", "LINE", "5,-5", "5,5", "LINE", "4,0.5", "6,0.5", "LINE", "6.8,1.8", "7,2",
                "DETAIL", "5,0", "2", "SC", "2", "20,20");

            Assert.Equal(new[]
            {
                "LINE 0,0,0 10,0,0", "LINE 5,-5,0 5,5,0", "LINE 4,0.5,0 6,0.5,0", "LINE 6.8,1.8,0 7,2,0",
                "CIRCLE 5,0,0 2", "LINE 16,20,0 24,20,0", "LINE 20,16,0 20,24,0", "CIRCLE 20,20,0 4", "LINE 18,21,0 22,21,0",
            }, drawing);
        }

        [Theory]
        // A zero radius is passed over for the next one.
        [InlineData("5,0|0|2|20,20", "CIRCLE 5,0,0 2|LINE 18,20,0 22,20,0|CIRCLE 20,20,0 2")]
        // An empty reply at the scale prompt keeps the scale given before.
        [InlineData("5,0|2|SC|3|SC||20,20", "CIRCLE 5,0,0 2|LINE 14,20,0 26,20,0|CIRCLE 20,20,0 6")]
        // Input ending at the radius or the insertion prompt adds nothing.
        [InlineData("5,0", "")]
        [InlineData("5,0|2", "")]
        public void DetailBranches(string replies, string added)
        {
            string[] drawing = Drawing(new[] { "LINE", "0,0", "10,0", "DETAIL" }.Concat(replies.Split('|')).ToArray());

            // The empty-reply cases expect only the first line, because RemoveEmptyEntries turns
            // "" into no entries.
            Assert.Equal(new[] { "LINE 0,0,0 10,0,0" }.Concat(added.Split('|', StringSplitOptions.RemoveEmptyEntries)), drawing);
        }
    }
}
