<?xml version="1.0" encoding="utf-8"?>
<!--
	The RSS Reader's item preview: an HTML page from one <item> as RSSItem.WriteToXml writes it.
	Parameters (Plugin.BuildItemPreview): FeedUrl, FeedName, ItemUrl, CommentUrl, CommentCount,
	ImageUrl. The description is copied as it is: its elements stay markup, and its text, escaped
	HTML included, stays text (the plugin does not decode the page after the transform).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" indent="yes"/>

	<xsl:param name="FeedUrl" select="''"/>
	<xsl:param name="FeedName" select="''"/>
	<xsl:param name="ItemUrl" select="''"/>
	<xsl:param name="CommentUrl" select="''"/>
	<xsl:param name="CommentCount" select="0"/>
	<xsl:param name="ImageUrl" select="''"/>

	<xsl:template match="/">
		<xsl:apply-templates select="item"/>
	</xsl:template>

	<xsl:template match="item">
		<html>
			<head>
				<title><xsl:value-of select="title"/></title>
				<style type="text/css">
					body { font-family: Verdana, Arial, sans-serif; font-size: 10pt; margin: 0; }
					.header { background-color: #6699CC; color: #FFFFFF; padding: 6px 8px; }
					.header a { color: #FFFFFF; }
					.feed { font-size: 8pt; }
					.title { font-size: 12pt; font-weight: bold; }
					.info { background-color: #E8EEF7; font-size: 8pt; padding: 3px 8px; }
					.body { padding: 8px; }
					.comments { border-top: 1px solid #C0C0C0; font-size: 8pt; padding: 4px 8px; }
				</style>
			</head>
			<body>
				<div class="header">
					<xsl:if test="$ImageUrl != ''">
						<img src="{$ImageUrl}" alt="{$FeedName}" align="right"/>
					</xsl:if>
					<div class="feed">
						<xsl:choose>
							<xsl:when test="$FeedUrl != ''">
								<a href="{$FeedUrl}"><xsl:value-of select="$FeedName"/></a>
							</xsl:when>
							<xsl:otherwise>
								<xsl:value-of select="$FeedName"/>
							</xsl:otherwise>
						</xsl:choose>
					</div>
					<div class="title">
						<xsl:choose>
							<xsl:when test="$ItemUrl != ''">
								<a href="{$ItemUrl}"><xsl:value-of select="title"/></a>
							</xsl:when>
							<xsl:otherwise>
								<xsl:value-of select="title"/>
							</xsl:otherwise>
						</xsl:choose>
					</div>
				</div>
				<div class="info">
					<xsl:value-of select="pubDate"/>
					<xsl:if test="creator != ''">
						<xsl:text> | </xsl:text><xsl:value-of select="creator"/>
					</xsl:if>
					<xsl:if test="subject != ''">
						<xsl:text> | </xsl:text><xsl:value-of select="subject"/>
					</xsl:if>
					<xsl:if test="source != ''">
						<xsl:text> | Source: </xsl:text>
						<a href="{source/@url}"><xsl:value-of select="source"/></a>
					</xsl:if>
				</div>
				<div class="body">
					<xsl:copy-of select="description/node()"/>
				</div>
				<xsl:if test="$CommentUrl != '' or $CommentCount &gt; 0">
					<div class="comments">
						<xsl:choose>
							<xsl:when test="$CommentUrl != ''">
								<a href="{$CommentUrl}">Comments (<xsl:value-of select="$CommentCount"/>)</a>
							</xsl:when>
							<xsl:otherwise>
								Comments (<xsl:value-of select="$CommentCount"/>)
							</xsl:otherwise>
						</xsl:choose>
					</div>
				</xsl:if>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
