<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html"/>
	<xsl:param name="style"/>
	<xsl:param name="path"/>
	<xsl:key name="rows" match="/data/*[2]/*" use="name()"/>
	<xsl:template match="/data">
		<html>
			<head><title><xsl:value-of select="key"/></title><style><xsl:value-of select="$style"/></style></head>
			<body>
				<h1><xsl:value-of select="key"/></h1>
				<p class="path"><xsl:value-of select="$path"/></p>
				<xsl:for-each select="*[2]/*[generate-id() = generate-id(key('rows', name())[1])]">
					<xsl:variable name="columns" select="*"/>
					<h2><xsl:value-of select="name()"/></h2>
					<table>
						<tr><xsl:for-each select="$columns"><th><xsl:value-of select="name()"/></th></xsl:for-each></tr>
						<xsl:for-each select="key('rows', name())">
							<xsl:variable name="row" select="."/>
							<tr><xsl:for-each select="$columns"><td><xsl:value-of select="$row/*[name() = name(current())]"/></td></xsl:for-each></tr>
						</xsl:for-each>
					</table>
				</xsl:for-each>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
