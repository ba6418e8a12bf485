<?xml version="1.0" encoding="utf-8"?>
<!-- IIS structure.xml (Root/IISWebService/IISWebServer...) to the panel 7.6 model (MigrModels76):
     element = class name, attribute = field, children in the order the restore adds them.
     One client for the IIS account; per site a domain with its hosting (system user, account,
     the site's IP, virtual directories with their MIME types and custom errors), its aliases
     and its subdomains. A site that is a subdomain of another site is written only as that
     site's subdomain. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="yes" encoding="utf-8"/>

	<xsl:variable name="upper" select="'ABCDEFGHIJKLMNOPQRSTUVWXYZ'"/>
	<xsl:variable name="lower" select="'abcdefghijklmnopqrstuvwxyz'"/>

	<xsl:key name="site" match="IISWebService/IISWebServer" use="@Name"/>
	<xsl:key name="subdomain" match="IISWebService/IISWebServer/Subdomain" use="@FullName"/>

	<xsl:template match="/Root">
		<dump>
			<Client login="IISDomains" pname="IISDomains">
				<xsl:apply-templates select="IISWebService/IISWebServer[not(key('subdomain', @Name))]"/>
			</Client>
		</dump>
	</xsl:template>

	<xsl:template match="IISWebServer">
		<Domain dom_name="{@Name}" displayName="{@Name}" htype="vrt_hst">
			<Hosting fp_adm="{@Name}">
				<xsl:call-template name="scripting"/>
				<SysUser login="{@Name}"/>
				<Account type="plain"/>
				<IpAddress ip_address="{IpAddress/@Address}"/>
				<xsl:apply-templates select="IISWebVirtualDir">
					<xsl:with-param name="source" select="concat(@Name, '/root')"/>
					<xsl:with-param name="target" select="'httpdocs'"/>
				</xsl:apply-templates>
			</Hosting>
			<xsl:for-each select="DomainAlias">
				<DomainAlias name="{@Name}" display_name="{@Name}"/>
			</xsl:for-each>
			<xsl:for-each select="Subdomain">
				<xsl:variable name="subdomain" select="@Name"/>
				<SubDomain name="{@Name}" display_name="{@Name}">
					<xsl:for-each select="key('site', @FullName)">
						<xsl:call-template name="scripting"/>
						<xsl:apply-templates select="IISWebVirtualDir">
							<xsl:with-param name="source" select="concat(@Name, '/root')"/>
							<xsl:with-param name="target" select="concat('subdomains/', $subdomain, '/httpdocs')"/>
						</xsl:apply-templates>
					</xsl:for-each>
				</SubDomain>
			</xsl:for-each>
		</Domain>
	</xsl:template>

	<!-- Scripting attributes of Hosting or SubDomain from the site's and its root directory's
	     script maps ("asp|php|") and ASP.NET version (2.0.50727 gives 2.0). -->
	<xsl:template name="scripting">
		<xsl:variable name="root" select="IISWebVirtualDir[translate(@Name, $lower, $upper) = 'ROOT']"/>
		<xsl:variable name="ext" select="translate(concat('|', AppExtensions/@Value, '|', $root/AppExtensions/@Value), $upper, $lower)"/>
		<xsl:variable name="php" select="($root/AppExtensions | AppExtensions)[@PhpISAPI][1]"/>
		<xsl:attribute name="asp"><xsl:value-of select="contains($ext, '|asp|')"/></xsl:attribute>
		<xsl:attribute name="php"><xsl:value-of select="contains($ext, '|php|')"/></xsl:attribute>
		<xsl:attribute name="perl"><xsl:value-of select="contains($ext, '|pl|')"/></xsl:attribute>
		<xsl:attribute name="python"><xsl:value-of select="contains($ext, '|py|')"/></xsl:attribute>
		<xsl:attribute name="coldfusion"><xsl:value-of select="contains($ext, '|cfm|')"/></xsl:attribute>
		<xsl:attribute name="ssi"><xsl:value-of select="contains($ext, '|shtml|')"/></xsl:attribute>
		<xsl:if test="$php">
			<xsl:attribute name="php_isapi"><xsl:value-of select="$php/@PhpISAPI"/></xsl:attribute>
			<xsl:if test="$php/@PhpVersion">
				<xsl:attribute name="php_version"><xsl:value-of select="$php/@PhpVersion"/></xsl:attribute>
			</xsl:if>
		</xsl:if>
		<xsl:attribute name="asp_dot_net"><xsl:value-of select="boolean(@DotNetVersion)"/></xsl:attribute>
		<xsl:if test="@DotNetVersion">
			<xsl:variable name="minor" select="substring-after(@DotNetVersion, '.')"/>
			<xsl:attribute name="managed_runtime_version">
				<xsl:value-of select="concat(substring-before(@DotNetVersion, '.'), '.', substring-before(concat($minor, '.'), '.'))"/>
			</xsl:attribute>
		</xsl:if>
	</xsl:template>

	<!-- One VirtualDirectory per IIS directory, written one after another; name is the virtual
	     path ("/" for the root), path is the content path in the domain (dump path
	     "<site>/root/x", in any case, gives "<target>/x"). -->
	<xsl:template match="IISWebVirtualDir">
		<xsl:param name="source"/>
		<xsl:param name="target"/>
		<xsl:param name="parent" select="''"/>
		<xsl:variable name="name">
			<xsl:choose>
				<xsl:when test="$parent = '' and translate(@Name, $lower, $upper) = 'ROOT'">/</xsl:when>
				<xsl:otherwise><xsl:value-of select="concat($parent, '/', @Name)"/></xsl:otherwise>
			</xsl:choose>
		</xsl:variable>
		<xsl:variable name="slashed" select="translate(@DataPath, '\', '/')"/>
		<!-- A directory mapped as a whole ends in "/." -->
		<xsl:variable name="dataPath" select="substring($slashed, 1, string-length($slashed) - 2 * (substring($slashed, string-length($slashed) - 1) = '/.'))"/>
		<VirtualDirectory name="{$name}">
			<xsl:attribute name="path">
				<xsl:choose>
					<xsl:when test="starts-with(translate($dataPath, $upper, $lower), translate($source, $upper, $lower))">
						<xsl:value-of select="concat($target, substring($dataPath, string-length($source) + 1))"/>
					</xsl:when>
					<xsl:otherwise><xsl:value-of select="$dataPath"/></xsl:otherwise>
				</xsl:choose>
			</xsl:attribute>
			<xsl:for-each select="Preferences">
				<xsl:attribute name="accessRead"><xsl:value-of select="translate(@AccessRead, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="accessWrite"><xsl:value-of select="translate(@AccessWrite, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="accessSource"><xsl:value-of select="translate(@AccessSource, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="accessScript"><xsl:value-of select="translate(@AccessScript, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="accessExecute"><xsl:value-of select="translate(@AccessExecute, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="enableDirBrowsing"><xsl:value-of select="translate(@AccessDirBrowsing, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="enableDefaultDoc"><xsl:value-of select="translate(@EnableDefaultDoc, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="requireSSL"><xsl:value-of select="translate(@AccessSSL, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="authAnonimous"><xsl:value-of select="translate(@AuthAnonymous, $upper, $lower)"/></xsl:attribute>
				<xsl:attribute name="dontLog"><xsl:value-of select="translate(@DontLog, $upper, $lower)"/></xsl:attribute>
			</xsl:for-each>
			<xsl:for-each select="Params/Param[@Name = 'DefaultDoc'][1]">
				<xsl:attribute name="defaultDoc"><xsl:value-of select="@Value"/></xsl:attribute>
			</xsl:for-each>
			<xsl:for-each select="Params/Param[@Name = 'HttpRedirect' and normalize-space(@Value) != ''][1]">
				<xsl:attribute name="redirect"><xsl:value-of select="@Value"/></xsl:attribute>
			</xsl:for-each>
			<xsl:for-each select="MIMEType">
				<MimeType extension="{@Extension}" content_type="{@Name}"/>
			</xsl:for-each>
			<xsl:for-each select="CustomError">
				<CustomError ErrorCode="{@Code}" Type="{@Type}" Location="{@Location}"/>
			</xsl:for-each>
		</VirtualDirectory>
		<xsl:apply-templates select="IISWebVirtualDir">
			<xsl:with-param name="source" select="$source"/>
			<xsl:with-param name="target" select="$target"/>
			<xsl:with-param name="parent" select="substring($name, 1 + number($name = '/'))"/>
		</xsl:apply-templates>
	</xsl:template>
</xsl:stylesheet>
