<?xml version="1.0" encoding="utf-8"?>
<!-- The log entries of LoggingUtility.FilterLogFileXml (<logs><log date level logger>message</log>...</logs>) as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/logs">
    <table>
      <tr><th>Date</th><th>Level</th><th>Logger</th><th>Message</th></tr>
      <xsl:for-each select="log">
        <tr>
          <td><xsl:value-of select="@date" /></td>
          <td><xsl:value-of select="@level" /></td>
          <td><xsl:value-of select="@logger" /></td>
          <td><pre><xsl:value-of select="." /></pre></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
