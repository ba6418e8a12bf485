<?xml version="1.0" encoding="utf-8"?>
<!-- IIS quick info (accountslist/account[@name, @fake]/domain[@name]) to the accounts info for
     panel 7.6: the same accounts and domains with their attributes, as the get-accounts command prints
     them and the selection, the key limits check and the template merge read them. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="yes" encoding="utf-8"/>

	<xsl:template match="/accountslist">
		<accountslist>
			<xsl:for-each select="account">
				<account>
					<xsl:copy-of select="@*"/>
					<xsl:for-each select="domain">
						<domain>
							<xsl:copy-of select="@*"/>
						</domain>
					</xsl:for-each>
				</account>
			</xsl:for-each>
		</accountslist>
	</xsl:template>
</xsl:stylesheet>
