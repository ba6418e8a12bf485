#!/usr/bin/perl
# Scout for Unix source hosts: migrmng sends this script over SSH, runs it with perl and reads
# <scout-result> from its output (UnixScoutProxy). It reports the OS and the load average; no
# Unix panel agent is detected.
use strict;

sub xml { my $s = shift; $s =~ s/&/&amp;/g; $s =~ s/</&lt;/g; $s =~ s/>/&gt;/g; $s =~ s/"/&quot;/g; return $s; }

my $os = `uname -srm`;
chomp $os;
my $loadavg = '0';
if (open(my $f, '<', '/proc/loadavg')) {
	($loadavg) = split(/\s+/, <$f>);
	close $f;
}
print '<scout-result><os-detection os="' . xml($os) . '" loadavg="' . xml($loadavg) . '"/><panel-detection/></scout-result>' . "\n";
