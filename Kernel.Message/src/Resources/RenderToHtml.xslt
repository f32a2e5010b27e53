<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the XML that a frame writes (SerializeToXml) as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>

  <xsl:template match="/">
    <html>
      <body>
        <xsl:apply-templates/>
      </body>
    </html>
  </xsl:template>

  <!-- Properties: one name/value row each. -->
  <xsl:template match="properties">
    <table border="1">
      <tr><th>Property</th><th>Value</th></tr>
      <xsl:for-each select="property">
        <tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@data"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- A composite: its leaves one after another under their names. -->
  <xsl:template match="composite">
    <div>
      <xsl:apply-templates select="properties"/>
      <xsl:for-each select="leaf">
        <h3><xsl:value-of select="@name"/></h3>
        <xsl:apply-templates select="*"/>
      </xsl:for-each>
    </div>
  </xsl:template>

  <!-- A table: a header row of column names, then one row per data row; a value left out of a
       row gives an empty cell. -->
  <xsl:template match="table">
    <xsl:apply-templates select="properties"/>
    <table border="1">
      <tr>
        <xsl:for-each select="columns/column"><th><xsl:value-of select="@name"/></th></xsl:for-each>
      </tr>
      <xsl:for-each select="rows/row">
        <xsl:variable name="row" select="."/>
        <tr>
          <xsl:for-each select="../../columns/column">
            <td><xsl:value-of select="$row/value[@name = current()/@name]/@data"/></td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- A collection: name, type and value rows. -->
  <xsl:template match="collection">
    <xsl:apply-templates select="properties"/>
    <table border="1">
      <tr><th>Name</th><th>Type</th><th>Value</th></tr>
      <xsl:for-each select="values/value">
        <tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@type"/></td><td><xsl:value-of select="@data"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- Binary data: its text as the frame writes it. -->
  <xsl:template match="binary">
    <xsl:apply-templates select="properties"/>
    <pre><xsl:value-of select="data"/></pre>
  </xsl:template>
</xsl:stylesheet>
