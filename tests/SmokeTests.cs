using Xunit;
public class SmokeTests { [Fact] public void Loads() { Assert.NotNull(typeof(Sylavel.ViewStateAnalyzer.WebProfiler.VSAnalyzerHandler)); } }
