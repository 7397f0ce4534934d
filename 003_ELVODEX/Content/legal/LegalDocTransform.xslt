<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/legaldoc">
    <div class="legal-doc">
      <h2><xsl:value-of select="@title" /></h2>
      <xsl:for-each select="section">
        <h3><xsl:value-of select="@title" /></h3>
        <xsl:for-each select="para"><p><xsl:value-of select="." /></p></xsl:for-each>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
