<?xml version="1.0" encoding="utf-8"?>
<!-- Accounts info to the selection the IIS agent reads (agentinfo/accountslist/account/domain[@name]):
     the selected domains of the selected accounts. The agent also reads accountslist/@type and
     fails without it; it does not use the value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="yes" encoding="utf-8"/>

	<xsl:template match="/accountslist">
		<agentinfo>
			<accountslist type="selected">
				<xsl:for-each select="account[@selected = 'true' or @selected = 'True']">
					<account name="{@name}">
						<xsl:for-each select="domain[@selected = 'true' or @selected = 'True']">
							<domain name="{@name}"/>
						</xsl:for-each>
					</account>
				</xsl:for-each>
			</accountslist>
		</agentinfo>
	</xsl:template>
</xsl:stylesheet>
