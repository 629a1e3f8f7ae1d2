<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html"/>
	<xsl:param name="style"/>
	<xsl:param name="path"/>
	<xsl:template match="/data">
		<html>
			<head><title><xsl:value-of select="key"/></title><style><xsl:value-of select="$style"/></style></head>
			<body>
				<h1><xsl:value-of select="key"/></h1>
				<p class="path"><xsl:value-of select="$path"/></p>
				<table>
					<tr><th>Path</th><td><xsl:value-of select="path"/></td></tr>
					<tr><th>Physical path</th><td><xsl:value-of select="physicalPath"/></td></tr>
					<tr><th>Exists</th><td><xsl:value-of select="exists"/></td></tr>
				</table>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
