/*
 * Checks BWXmlConfig loading: overrideDefaultPaths sets the folders searched in order, getConfig
 * loads and caches the named file, target variables and environment variables are substituted into
 * values, and the typed getValue falls back to its default. The test writes two temporary folders
 * and sets environment variables, then removes the folders and the target setting afterwards.
 */
using System;
using System.IO;
using AlnoLio;
using Xunit;

public class BWXmlConfigTests
{
    /// <summary>
    /// "$host" is resolved from the target "test" selected by ClientTarget, and
    /// "{ALNOLIO_TEST_HOME}" from the environment variable of that name; timeout, blank and retries
    /// test the typed defaults.
    /// </summary>
    const string Cfg =
        "<bw:config xmlns:bw='http://www.configschema.example/2001/ehtml'>" +
        "<bw:targets><bw:target name='test'><bw:var name='host' value='127.0.0.1'/></bw:target></bw:targets>" +
        "<bw:xmlrpc url='http://$host/rpc'><bw:server>http://$host:8080/</bw:server></bw:xmlrpc>" +
        "<bw:sysdirs><bw:log>{ALNOLIO_TEST_HOME}/log</bw:log></bw:sysdirs>" +
        "<bw:timeout>30</bw:timeout><bw:blank> </bw:blank><bw:retries>many</bw:retries></bw:config>";

    [Fact]
    public void LoadsNamedConfigFromChainWithTargetVarsAndDefaults()
    {
        string first = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string second = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(first);
        Directory.CreateDirectory(second);
        File.WriteAllText(Path.Combine(first, "TestCom.config"), "");   // empty files count as missing
        File.WriteAllText(Path.Combine(second, "TestCom.config"), Cfg);
        Environment.SetEnvironmentVariable("ClientTarget", "test");
        Environment.SetEnvironmentVariable("ALNOLIO_TEST_HOME", "/home/t");
        try
        {
            // The first folder is searched first, but its empty file is skipped, so the config
            // comes from the second folder, as getPath confirms.
            BWXmlConfig.overrideDefaultPaths(first, second);
            BWXmlConfig c = BWXmlConfig.getConfig(typeof(BWXmlConfigTests), "TestCom", false, null);

            Assert.True(c.isValid());
            // A second call returns the same instance, so the loaded config is cached per name.
            Assert.Same(c, BWXmlConfig.getConfig(typeof(BWXmlConfigTests), "TestCom", false, null));
            Assert.Equal(second, c.getPath());
            Assert.Equal("http://127.0.0.1:8080/", c.getValue("", "xmlrpc", "server"));
            Assert.Equal("http://127.0.0.1/rpc", c.getAttrValue(null, "url", "xmlrpc"));
            Assert.Equal("/home/t/log", c.getValue("", "sysdirs", "log"));
            // The int default 5 is replaced only by a parsable value: "30" gives 30, while a
            // missing element, a blank one and "many" all give 5.
            Assert.Equal(30, c.getValue(5, "timeout"));
            Assert.Equal(5, c.getValue(5, "missing"));
            Assert.Equal(5, c.getValue(5, "blank"));
            Assert.Equal(5, c.getValue(5, "retries"));
            // With a string default, a blank element gives "" instead of the default, unlike the
            // int case above.
            Assert.Equal("", c.getValue("def", "blank"));
            Assert.Equal("def", c.getValue("def", "xmlrpc", "missing"));

            // No folder holds a TestAbsent.config, so the config is invalid and every getValue
            // returns its default.
            BWXmlConfig none = new BWXmlConfig("TestAbsent");
            Assert.False(none.isValid());
            Assert.Equal(7, none.getValue(7, "timeout"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("ClientTarget", null);
            Directory.Delete(first, true);
            Directory.Delete(second, true);
        }
    }
}
